using System;

namespace Faces.Common
{
    [Serializable]
    public class Face
    {
        public Face()
        {
        }

        /// <summary>
        /// Face Id  
        /// </summary>
        public Guid Id { get; set; }
        public long MediaItemId { get; set; }
        /// <summary>
        /// Face descriptor
        /// </summary>
        public float[] Descriptor { get; set; }
        /// <summary>
        /// Parent FileName  
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Parent Faces Request  
        /// </summary>
        public int Parent { get; set; }
        /// <summary>
        /// Face rect
        /// </summary>
        public Rectangle FaceRect { get; set; }
        /// <summary>
        /// Face Is ignored.
        /// </summary>
        public bool Ignore { get; set; }
        /// <summary>
        /// Hash fast similarity  
        /// </summary>
        public ulong DifferenceHash { get; set; }

        /// <summary>
        /// The hash uses only Parent and the face rectangle, so two faces at the same spot in the
        /// same request hash alike whatever their Id or descriptor; FaceRect must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: Parent 3 with rect (10, 20, 40, 40) hashes the string "3_10_20_40_40", left
            // before top.
            return Utils.GetDeterministicHashCode(Parent + "_" +
                FaceRect.Left + "_" + FaceRect.Top + "_" + FaceRect.Width + "_" + FaceRect.Height);
        }

        /// <summary>
        /// Id of most similar auto cluster.
        /// </summary>
        public Guid? SimilarClusterId { get; set; }

        /// <summary>
        /// Id of predicted person.
        /// </summary>
        public Guid? PersonId { get; set; }

        /// <summary>
        /// Distance between current descriptor and predicted cluster.
        /// </summary>
        public double? Distance { get; set; }

        /// <summary>
        /// State of face.
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// State values beside those of PredictState.
        /// </summary>
        public static class ProcessState
        {
            public const int NeedClassification = 0;
            public const int UserConfirmClassification = 4;
        }
    }
}

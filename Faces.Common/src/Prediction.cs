using System;

namespace Faces.Common
{
    /// <summary>
    /// Unlike Face, Distance and PersonId are required here, so every prediction names a person.
    /// </summary>
    public class Prediction
    {
        /// <summary>
        /// Id 
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Distance between current descriptor and predicted cluster.
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Id of predicted person.
        /// </summary>
        public Guid PersonId { get; set; }

        /// <summary>
        /// Id of face.
        /// </summary>
        public Guid FaceId { get; set; }
    }
}

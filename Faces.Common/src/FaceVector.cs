/*
 * Holds one face's descriptor with its ids; SimilarCluster keeps these as its face members.
 */
using System;

namespace Faces.Common
{
    public class FaceVector
    {
        public Guid Id { get; set; }
        public long MediaItemId { get; set; }
        /// <summary>
        /// Face descriptor
        /// </summary>
        public float[] Descriptor { get; set; }

    }
}

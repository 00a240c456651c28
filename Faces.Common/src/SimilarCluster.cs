/*
 * Groups face vectors under one Id and timestamp, with a hash that depends only on which face Ids
 * the cluster holds. HashCode caches that hash; it is computed on first read or taken from a
 * setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faces.Common
{
    public class SimilarCluster
    {
        /// <summary>
        /// Unique Id of similar cluster.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Time stamp of similar cluster.
        /// </summary>
        public DateTime Time { get; set; }
        public ICollection<FaceVector> Faces { get; set; }

        int hashCode;
        /// <summary>
        /// A zero field means not yet computed, so a real hash of zero is recomputed on each read;
        /// once nonzero, later changes to Faces leave the value unchanged unless it is set.
        /// </summary>
        public int HashCode { get
            {
                if (hashCode == 0)
                    hashCode = GetHashCode();
                return hashCode;
            }
            set
            {
                hashCode = value;
            }
        }
        /// <summary>
        /// Sorting by Id makes the result order-independent: faces {B, A} and {A, B} give the same
        /// string and hash. Faces must not be null.
        /// </summary>
        public override int GetHashCode()
        {
            var orderedIds = Faces.OrderBy(x => x.Id);
            var concatedIds = string.Empty;
            foreach (var id in orderedIds)
            {
                concatedIds += id.Id;
            }
            return Utils.GetDeterministicHashCode(concatedIds);
        }
    }
}

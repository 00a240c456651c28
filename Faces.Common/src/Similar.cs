/*
 * Integer Id with an int array, persisted through Utils.SaveSimilars.
 */
using System;

namespace Faces.Common
{
    [Serializable]
    public class Similar
    {
        public int Id { get; set; }
        public int[] Similars { get; set; }
    }
}

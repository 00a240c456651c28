using System;

namespace Faces.Common
{
    [Serializable]
    public class FileFaces
    {
        /// <summary>
        /// Id is derived from FileName, so renaming a file changes its Id.
        /// </summary>
        public int Id => GetHashCode();

        /// <summary>
        /// File Id.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// File last modified time.
        /// </summary>
        public DateTime LastModified { get; set; }
        /// <summary>
        /// Faces in file.
        /// </summary>
        public Face[] Faces { get; set; }

        /// <summary>
        /// FileName must be non-null, as the hash walks its characters.
        /// </summary>
        public override int GetHashCode()
        {
            return Utils.GetDeterministicHashCode(FileName);
        }
    }
}

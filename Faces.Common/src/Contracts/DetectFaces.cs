namespace Faces.Contracts
{
    /// <summary>
    /// Asks for the faces of one preview, or for clustering when NeedClustering is set.
    /// </summary>
    public class DetectFaces
    {
        public string CatalogDbName { get; set; }
        public string PreviewPath { get; set; }
        public string FilePath { get; set; }
        public long MediaItemId { get; set; }
        /// <summary>
        /// EXIF orientation of the preview: 3, 6 and 8 rotate it before detection.
        /// </summary>
        public int Orientation { get; set; }
        public bool DoNotResize { get; set; }
        public bool NeedClustering { get; set; }
    }
}

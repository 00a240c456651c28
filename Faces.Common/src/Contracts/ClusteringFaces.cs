/*
 * Message naming the catalog database whose faces are to be clustered.
 */
namespace Faces.Contracts
{
    public class ClusteringFaces
    {
        public string CatalogDbName { get; set; }
    }
}

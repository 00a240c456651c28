using System;

namespace Faces.Contracts
{
    /// <summary>
    /// Guid.Empty as PersonId predicts for every person.
    /// </summary>
    public class PredictPerson
    {
        public string CatalogDbName { get; set; }
        public Guid PersonId { get; set; }
    }
}

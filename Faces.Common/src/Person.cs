using System;
using System.Collections.Generic;

namespace Faces.Common
{
    public class Person
    {
        public Person()
        {
        }

        /// <summary>
        /// Person Id.  
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a person may exist without this id.
        /// </summary>
        public long? PeopleId { get; set; }
        /// <summary>
        /// Person name.  
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// Query for faces.  
        /// </summary>
        public ICollection<Face> Faces { get; set; }
        /// <summary>
        /// Rejected faces.  
        /// Faces that were detected incorrectly are stored here.  
        /// </summary>
        public List<Guid> RejectedFaces { get; set; }
    }
}

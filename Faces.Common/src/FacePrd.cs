using System;


namespace Faces.Common
{
	/// <summary>
	/// A reduced view of Face carrying only the fields a prediction needs.
	/// </summary>
	public class FacePrd
	{
		/// <summary>
		/// Face Id  
		/// </summary>
		public Guid Id { get; set; }
		/// <summary>
		/// Face descriptor
		/// </summary>
		public float[] Descriptor { get; set; }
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
	}
}

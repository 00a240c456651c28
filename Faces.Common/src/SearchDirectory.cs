/*
 * Directory path with an Ignore flag, saved through Utils.SaveDirs.
 */
using System;

namespace Faces.Common
{
	[Serializable]
	public class SearchDirectory
	{
		public SearchDirectory()
		{
			Ignore = false;
		}
		public string Directory { get; set; }
		public bool Ignore { get; set; }
	}
}

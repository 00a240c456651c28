/*
 * Keyed collection of Catalog elements, created as CatalogConfig and keyed by CatalogName, that
 * can be read by position, added to or removed from.
 */
using System.Configuration;

namespace Faces.Detector;

[ConfigurationCollection(typeof(CatalogConfig), AddItemName = "Catalog")]
public class CatalogCollection : ConfigurationElementCollection
{
	protected override ConfigurationElement CreateNewElement() => new CatalogConfig();

	protected override object GetElementKey(ConfigurationElement element) => ((CatalogConfig) element).CatalogName;

	public CatalogConfig this[int idx] => (CatalogConfig) BaseGet(idx);

	public void AddCatalog(CatalogConfig config) => BaseAdd(config);

	/// <summary>
	/// Removes only the first entry that Equals config; when none matches, the collection is left
	/// unchanged.
	/// </summary>
	public void RemoveCatalog(CatalogConfig config) {
		int index = -1;
		for (int i = 0; i < Count; i++)
		{
			if (this[i].Equals(config))
			{
				index = i;
				break;
			}
		}
		if (index != -1)
			BaseRemoveAt(index);
	}
}

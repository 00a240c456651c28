/*
 * Loads a configuration section from a given XML file and exposes a Catalogs collection plus
 * optional flags and paths with defaults. GetServiceSection opens the file, moves to its first
 * element and passes that element's subtree to Get, which deserializes a new section from it.
 * Unknown elements and attributes are accepted and ignored, so extra markup does not stop loading.
 */
using System.Configuration;
using System.Xml;

namespace Faces.Detector;

public class CatalogsConfigSection : ConfigurationSection
{
	/// <summary>
	/// Returning true marks an unknown element as handled, so deserialization skips it instead of
	/// throwing.
	/// </summary>
	protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader) => true;

	/// <summary>
	/// Unknown attributes are likewise accepted and dropped.
	/// </summary>
	protected override bool OnDeserializeUnrecognizedAttribute(string name, string value) => true;

	/// <summary>
	/// Throws on a null reader; otherwise a new section is filled from the reader's content.
	/// </summary>
	public static CatalogsConfigSection Get(XmlReader reader) {
		if (reader == null)
			throw new ArgumentNullException(nameof (reader));
		CatalogsConfigSection configSection = new CatalogsConfigSection();
		// DeserializeSection expects the section's element to be the reader's next node.
		configSection.DeserializeSection(reader);
		return configSection;
	}

	/// <summary>
	/// Errors from opening or parsing the file reach the caller; the section is fully read before
	/// the stream and reader are disposed.
	/// </summary>
	public static CatalogsConfigSection GetServiceSection(string filePath) {
		using (FileStream input = File.OpenRead(filePath))
		{
			using (XmlReader reader = XmlReader.Create(input))
			{
				// Skips nodes until the section's element; its subtree reader starts just before it,
				// indented or not.
				while (reader.NodeType != XmlNodeType.Element)
					reader.Read();
				// ReadSubtree limits the inner reader to this element and its descendants, so
				// nothing after the root element is read.
				return Get(reader.ReadSubtree());
			}
		}
	}

	[ConfigurationProperty("Catalogs")]
	public CatalogCollection Catalogs {
		get => (CatalogCollection) this["Catalogs"];
		set => this["Catalogs"] = value;
	}

	[ConfigurationProperty("disableCheckUpdates", DefaultValue = false, IsRequired = false)]
	public bool DisableCheckUpdates {
		get => (bool) this["disableCheckUpdates"];
		set => this["disableCheckUpdates"] = value;
	}

	/// <summary>
	/// Values containing any InvalidCharacters are rejected by the validator; the getter trims
	/// surrounding whitespace, so " x " reads as "x".
	/// </summary>
	[ConfigurationProperty("initialFileDefaultFolder", DefaultValue = "", IsRequired = false)]
	[StringValidator(InvalidCharacters = "/*?<>|")]
	public string InitialFileDefaultFolder {
		get => this["initialFileDefaultFolder"].ToString().Trim();
		set => this["initialFileDefaultFolder"] = value;
	}

	[ConfigurationProperty("defaultMediaStorePath", DefaultValue = "", IsRequired = false)]
	[StringValidator(InvalidCharacters = "/*?<>|")]
	public string DefaultMediaStorePath {
		get => this["defaultMediaStorePath"].ToString().Trim();
		set => this["defaultMediaStorePath"] = value;
	}

	[ConfigurationProperty("defaultThumbnailsStorePath", DefaultValue = "", IsRequired = false)]
	[StringValidator(InvalidCharacters = "/*?<>|")]
	public string DefaultThumbnailsStorePath {
		// Unlike the two paths above, this getter returns null when the stored value is null.
		get => this["defaultThumbnailsStorePath"]?.ToString().Trim();
		set => this["defaultThumbnailsStorePath"] = value;
	}

	[ConfigurationProperty("checkdirsonstart", DefaultValue = true, IsRequired = false)]
	public bool CheckDirsOnStart {
		get => (bool) this["checkdirsonstart"];
		set => this["checkdirsonstart"] = value;
	}

	[ConfigurationProperty("facerecognition", DefaultValue = true, IsRequired = false)]
	public bool FaceRecognition {
		get => (bool) this["facerecognition"];
		set => this["facerecognition"] = value;
	}

	[ConfigurationProperty("enableVideoPreview", DefaultValue = false, IsRequired = false)]
	public bool EnableVideoPreview {
		get => (bool) this["enableVideoPreview"];
		set => this["enableVideoPreview"] = value;
	}

	/// <summary>
	/// Kept as free text; this section does not check it against a fixed set of values.
	/// </summary>
	[ConfigurationProperty("videoConvertPriority", DefaultValue = "low", IsRequired = false)]
	public string VideoConvertPriority {
		get => (string) this["videoConvertPriority"];
		set => this["videoConvertPriority"] = value;
	}

	[ConfigurationProperty("disableautodect", DefaultValue = false, IsRequired = false)]
	public bool DisableAutodect {
		get => (bool) this["disableautodect"];
		set => this["disableautodect"] = value;
	}

	[ConfigurationProperty("securitylinks", DefaultValue = false, IsRequired = false)]
	public bool SecurityLinks {
		get => (bool) this["securitylinks"];
		set => this["securitylinks"] = value;
	}
}

/*
 * Exposes the settings of one catalog as typed properties, each reading and writing the base
 * element's value under an XML attribute name that can differ from the property name, as webaccess
 * does for EnableWebClient. Path-style getters trim whitespace on read, while names, credentials,
 * ports and the language code come back exactly as stored. Among the trimming getters, only the
 * thumbnail and video path ones tolerate a null value. Validator attributes check values as they
 * are assigned. Optional attributes missing from the file take their DefaultValue, and the
 * database and port defaults are the public constants declared after the properties.
 */
using Faces.Common;
using System.Configuration;
using System.Reflection;
using System.Xml;

namespace Faces.Detector
{
    /// <summary>
    /// Element for one catalog entry in catalogs.config; every property is read and written through
    /// the ConfigurationElement indexer under its XML attribute name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public sealed class CatalogConfig : ConfigurationElement
    {
        #region properties

        /// <summary>
        /// IsRequired means a catalog element without catalogName fails to load, so the "none"
        /// default only applies to instances built in code.
        /// </summary>
        [ConfigurationProperty("catalogName", DefaultValue = "none", IsRequired = true)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string CatalogName
        {
            // Returns the stored name as is, without the trimming the path getters apply, so
            // leading or trailing spaces in the attribute stay part of the name.
            get { return (string)this["catalogName"]; }
            // The validator checks every assigned value: "main" passes, "a#b" or "x/y" throw
            // because of the forbidden characters, and an empty string or one of 61 characters
            // throws on the length limits.
            set { this["catalogName"] = value; }
        }

        /// <summary>
        /// No DefaultValue and no validator, so this attribute accepts any string.
        /// </summary>
        [ConfigurationProperty("webUserCreatorId", IsRequired = false)]
        public string WebUserCreatorId
        {
            get { return (string)this["webUserCreatorId"]; }
            set { this["webUserCreatorId"] = value; }
        }

        [ConfigurationProperty("fileShareUser", IsRequired = false)]
        public string FileShareUser
        {
            get { return (string)this["fileShareUser"]; }
            set { this["fileShareUser"] = value; }
        }

        /// <summary>
        /// Like fileShareUser, the password has no validator and no trimming, so it is stored and
        /// returned exactly as written.
        /// </summary>
        [ConfigurationProperty("fileSharePassword", IsRequired = false)]
        public string FileSharePassword
        {
            get { return (string)this["fileSharePassword"]; }
            set { this["fileSharePassword"] = value; }
        }

        /// <summary>
        /// A separate attribute from catalogName; the two are read and written independently, and
        /// neither getter falls back on the other.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = false)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("description", IsRequired = false)]
        public string Description
        {
            get { return (string)this["description"]; }
            set { this["description"] = value; }
        }

        /// <summary>
        /// The forbidden set blocks forward slashes but not backslashes or colons, so a value like
        /// C:\temp passes while C:/temp is rejected.
        /// </summary>
        [ConfigurationProperty("blobStoreTemp", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string BlobStoreTemp
        {
            // Trims surrounding whitespace on read, so a value written with spaces comes back
            // without them.
            get { return this["blobStoreTemp"].ToString().Trim(); }
            set { this["blobStoreTemp"] = value; }
        }

        [ConfigurationProperty("mediaStorePath", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string MediaStorePath
        {
            // Same trimming as BlobStoreTemp: an attribute of "  media  " reads back as "media",
            // while the setter stores the untrimmed text.
            get { return this["mediaStorePath"].ToString().Trim(); }
            set { this["mediaStorePath"] = value; }
        }

        [ConfigurationProperty("dropFolder", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string DropFolder
        {
            // Trimmed on read like the other path attributes, so a value made only of spaces reads
            // back as an empty string.
            get { return this["dropFolder"].ToString().Trim(); }
            set { this["dropFolder"] = value; }
        }

        [ConfigurationProperty("folderTemplate", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string FolderTemplate
        {
            get { return this["folderTemplate"].ToString().Trim(); }
            set { this["folderTemplate"] = value; }
        }

        [ConfigurationProperty("filenameTemplate", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string FilenameTemplate
        {
            get { return this["filenameTemplate"].ToString().Trim(); }
            set { this["filenameTemplate"] = value; }
        }

        [ConfigurationProperty("thumbnailsStorePath", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string ThumbnailsStorePath
        {
            get
            {
                // Unlike the path getters above, this one returns null instead of throwing when
                // the stored value is null.
                return this["thumbnailsStorePath"] == null ? null : this["thumbnailsStorePath"].ToString().Trim();
            }
            set { this["thumbnailsStorePath"] = value; }
        }

        [ConfigurationProperty("videoStorePath", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string VideoStorePath
        {
            get
            {
                // Same null-tolerant read as ThumbnailsStorePath; when the attribute is absent
                // this yields the empty default, not null.
                return this["videoStorePath"] == null ? null : this["videoStorePath"].ToString().Trim();
            }
            set { this["videoStorePath"] = value; }
        }

        /// <summary>
        /// Independent of videoStorePath; both can appear in one catalog element, and each keeps
        /// its own value.
        /// </summary>
        [ConfigurationProperty("videoStorePathNew", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "/*?<>|")]
        public string VideoStorePathNew
        {
            get
            {
                return this["videoStorePathNew"] == null ? null : this["videoStorePathNew"].ToString().Trim();
            }
            set { this["videoStorePathNew"] = value; }
        }

        /// <summary>
        /// Default values come from the constants further down, which attribute arguments can
        /// reference because they are const.
        /// </summary>
        [ConfigurationProperty("databaseServer", DefaultValue = DefaultDatabaseServer, IsRequired = false)] // localhost
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string DatabaseServer
        {
            // Returned untrimmed; when the attribute is absent, this yields DefaultDatabaseServer.
            get { return (string)this["databaseServer"]; }
            set { this["databaseServer"] = value; }
        }

        /// <summary>
        /// The catalog level defaults to true, while the section-level securitylinks defaults to
        /// false.
        /// </summary>
        [ConfigurationProperty("securitylinks", DefaultValue = true, IsRequired = false)]
        public bool SecurityLinks
        {
            get { return (bool)this["securitylinks"]; }
            set { this["securitylinks"] = value; }
        }

        [ConfigurationProperty("isNeedToApplyMetadata", DefaultValue = false, IsRequired = false)]
        public bool IsNeedToApplyMetadata
        {
            get { return (bool)this["isNeedToApplyMetadata"]; }
            set { this["isNeedToApplyMetadata"] = value; }
        }

        [ConfigurationProperty("restapi", DefaultValue = false, IsRequired = false)]
        public bool EnableRestApi
        {
            // restapi defaults to false, so the getter returns true only when the element carries
            // restapi="true"; RestApiPort keeps its own default whatever this flag holds.
            get { return (bool)this["restapi"]; }
            set { this["restapi"] = value; }
        }

        [ConfigurationProperty("ftsLoader", DefaultValue = true, IsRequired = false)]
        public bool EnableFtsLoader
        {
            // An element without ftsLoader reads true here, so turning the loader off needs
            // ftsLoader="false" written explicitly.
            get { return (bool)this["ftsLoader"]; }
            set { this["ftsLoader"] = value; }
        }

        [ConfigurationProperty("ailabels", DefaultValue = false, IsRequired = false)]
        public bool EnableAILabels
        {
            // The file must use the attribute key ailabels; the property name EnableAILabels is
            // not what the XML carries.
            get { return (bool)this["ailabels"]; }
            set { this["ailabels"] = value; }
        }

        [ConfigurationProperty("faces", DefaultValue = true, IsRequired = false)]
        public bool EnableFaces
        {
            // faces is a catalog-level attribute separate from the section-level facerecognition
            // attribute, and each getter reads only its own value.
            get { return (bool)this["faces"]; }
            set { this["faces"] = value; }
        }

        [ConfigurationProperty("ailabelslang", DefaultValue = "en", IsRequired = false)]
        public string AILabelsLang
        {
            // Converted with ToString and not trimmed, so a padded value such as " en" keeps its
            // space; a missing attribute gives the en default.
            get { return this["ailabelslang"].ToString(); }
            set { this["ailabelslang"] = value; }
        }

        [ConfigurationProperty("webaccess", DefaultValue = false, IsRequired = false)]
        public bool EnableWebClient
        {
            // The XML attribute is webaccess, not the property name, so a file writing
            // EnableWebClient leaves this at its false default.
            get { return (bool)this["webaccess"]; }
            set { this["webaccess"] = value; }
        }

        [ConfigurationProperty("active", DefaultValue = true, IsRequired = false)]
        public bool Active
        {
            // Returns true unless the element carries active="false", because the default is true.
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }

        [ConfigurationProperty("viewerCanDownloadOriginal", DefaultValue = true, IsRequired = false)]
        public bool ViewerCanDownloadOriginal
        {
            get { return (bool)this["viewerCanDownloadOriginal"]; }
            set { this["viewerCanDownloadOriginal"] = value; }
        }

        [ConfigurationProperty("disableVideoPreview", DefaultValue = false, IsRequired = false)]
        public bool DisableVideoPreview
        {
            // disableVideoPreview is a negative flag at catalog level, while the section holds a
            // positive enableVideoPreview; the two are separate attributes, and neither getter
            // consults the other.
            get { return (bool)this["disableVideoPreview"]; }
            set { this["disableVideoPreview"] = value; }
        }

        // Optional params
        [ConfigurationProperty("databasePort", DefaultValue = DefaultDatabasePort, IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string DatabasePort
        {
            // Ports are kept as strings, so callers must parse them; the validator only limits
            // length and a set of punctuation, not digits.
            get { return this["databasePort"].ToString(); }
            set { this["databasePort"] = value; }
        }

        [ConfigurationProperty("transportPort", DefaultValue = DefaultTransportPort, IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string TransportPort
        {
            // Letters are not in the forbidden set, so a value such as 80a passes validation;
            // turning it into a number is left to the caller.
            get { return this["transportPort"].ToString(); }
            set { this["transportPort"] = value; }
        }

        [ConfigurationProperty("restApiPort", DefaultValue = DefaultRestApiPort, IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string RestApiPort
        {
            // Returned as the stored text; DefaultRestApiPort applies only when the attribute is
            // missing.
            get { return this["restApiPort"].ToString(); }
            set { this["restApiPort"] = value; }
        }

        [ConfigurationProperty("fileTransportPort", DefaultValue = DefaultFileTransferPort, IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string FileTransportPort
        {
            // The attribute key is fileTransportPort, which differs from the wording of its
            // DefaultFileTransferPort constant; the file must use the key.
            get { return this["fileTransportPort"].ToString(); }
            set { this["fileTransportPort"] = value; }
        }

        [ConfigurationProperty("databaseUser", DefaultValue = DefaultDatabaseUser, IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|\\", MinLength = 1, MaxLength = 60)]
        public string DatabaseUser
        {
            // Unlike the password, this field forbids punctuation, so a user such as a@b throws on
            // assignment.
            get { return this["databaseUser"].ToString(); }
            set { this["databaseUser"] = value; }
        }

        /// <summary>
        /// Only the length is checked here, so a password may contain any punctuation but must be 1
        /// to 60 characters long.
        /// </summary>
        [ConfigurationProperty("databasePassword", DefaultValue = DefaultDatabasePassword, IsRequired = false)]
        [StringValidator(MinLength = 1, MaxLength = 60)]
        public string DatabasePassword
        {
            get { return this["databasePassword"].ToString(); }
            set { this["databasePassword"] = value; }
        }
        #endregion

        /// <summary>
        /// These constants double as attribute defaults, so changing one changes what a catalog
        /// without that attribute loads as.
        /// </summary>
        public const string DefaultDatabaseServer = "localhost";

        public const string DefaultDatabaseUser = "postgres";

        public const string DefaultDatabasePassword = "postgres";

        /// <summary>
        /// Port defaults are strings so they can serve as DefaultValue for the string-typed port
        /// properties.
        /// </summary>
        public const string DefaultDatabasePort = "5432";

        public const string DefaultTransportPort = "8082";

        public const string DefaultRestApiPort = "8090";

        public const string DefaultFileTransferPort = "8084";

        /// <summary>
        /// Holds only a file name, with no directory part.
        /// </summary>
        public const string ConfigFileName = "catalogs.config";

        /// <summary>
        /// Leaves every property at its attribute default until setters or deserialization fill it.
        /// </summary>
        public CatalogConfig()
        {
        }

        /// <summary>
        /// Assigning the name here runs the CatalogName validator, so an invalid name throws at
        /// construction.
        /// </summary>
        public CatalogConfig(string catalogName)
        {
            this.CatalogName = catalogName;
        }

        /// <summary>
        /// Returning true swallows unknown child elements, so extra elements in the file never make
        /// loading fail.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            return true;
        }

        /// <summary>
        /// Unknown attributes are ignored in the same way instead of raising a configuration error.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }
    }
}

/*
 * Command-line options: the catalog name defaults to NetCatalog, and a non-empty thumbnail path
 * makes Program override that catalog's thumbnail folder.
 */
using CommandLine;

namespace Faces.Detector;

public class Options
{
    [Option('c', "catalog", Required = false, Default = "NetCatalog", HelpText = "Set catalog name" )]
    public string? CatalogName { get; set; }
    
    [Option('r', "thumb", Required = false, Default = "", HelpText = "Set thumbnail path")]
    public string? ThumbPath {get; set;}
}

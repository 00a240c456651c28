/*
 * Locates a Windows service's install folder and configuration through the registry and reads
 * catalog settings from them. GetThumbDir ties these together: it finds the service's folder,
 * reads the catalog configuration beside it, and returns the named catalog's thumbnail store.
 * Failing that, it falls back to a cache folder in the service account's roaming profile.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using System.Configuration;

namespace Faces.Detector;

public partial class ServiceConfigUtils
{
    public static string SystemServiceName = "caltaromngsrv";
    public static string GetInstalledServicePath(string serviceName)
    {
        // Registry.GetValue returns null when the service key is missing and the empty default
        // when ImagePath is missing. Quotes are trimmed from both ends of the path.
        object result = Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + serviceName, "ImagePath", "");
        if (result == null)
            return null;
        return result.ToString().Trim(new char[] { '"' });
    }
    
    public static string GenerateConfigPath(string serviceName)
    {
        var path = GetInstalledServicePath(serviceName);
        if (string.IsNullOrEmpty(path))
            return null;
        path = Path.Combine(Path.GetDirectoryName(path), "Caltaro.Server.exe.config");
        return path;
    }

    public static string GetTemporaryPath(string root)
    {
        // A null root gives a path relative to the working directory, and the folder is created if
        // absent so callers can write to it at once.
        var tempPath = Path.Combine(root ?? string.Empty, "Caltaro Software\\Caltaro\\Temporary");
        DirectoryInfo dir = new DirectoryInfo(tempPath);
        if (!dir.Exists)
            dir.Create();
        return tempPath;
    }

    public static string GetThumbnailsStorePath(string setted, SecurityIdentifier userSecurityIdentifier)
    {
        // A non-empty setted path is returned as is. Otherwise the profile folder for the SID is
        // read from ProfileList with its variables expanded, and null is returned when no SID or
        // profile entry exists.
        if (string.IsNullOrEmpty(setted))
        {
            if (userSecurityIdentifier != null)
            {
                var key = Registry.LocalMachine;
                key = key.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + userSecurityIdentifier.ToString());
                if (key != null)
                {
                    string userPath = Environment.ExpandEnvironmentVariables(key.GetValue("ProfileImagePath").ToString()) + "\\" + "AppData\\Roaming";
                    key.Dispose();
                    return Path.Combine(GetTemporaryPath(userPath), "ThumbnailCache");
                }
            }
            return null;
        }

        return setted;
    }

    public static CatalogsConfigSection GetCatalogsConfiguration(string configPath, out Configuration configuration)
    {
        // Reads the given file when a path is supplied, else the running executable's own config;
        // configuration is handed back so the caller can edit and save it.
        if (configPath != null)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = configPath;
            configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }
        else
        {
            configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        return (CatalogsConfigSection)configuration.GetSection("ServerCatalogs");
    }

    public static string GetThumbDir(string catalogName)
    {
        var configPath = Path.Combine(Path.GetDirectoryName(GenerateConfigPath(SystemServiceName)), CatalogConfig.ConfigFileName);
        var serverCatalogSection = CatalogsConfigSection.GetServiceSection(configPath);
        foreach (CatalogConfig catalog in serverCatalogSection.Catalogs)
        {
            // The first catalog with this name and a non-empty store path wins.
            if (catalog.CatalogName == catalogName && !string.IsNullOrEmpty(catalog.ThumbnailsStorePath))
            {
                return catalog.ThumbnailsStorePath;
            }
        }
        return GetThumbnailsStorePath(null, GetUserSecurityIdentifier(SystemServiceName));
    }
}

using System.Security.Principal;
using Microsoft.Win32;

namespace Faces.Detector;

public partial class ServiceConfigUtils
{
    /// <summary>
    /// The account that the named Windows service runs under, read from its registry entry; null
    /// when the service or its account is not there.
    /// </summary>
    public static SecurityIdentifier GetUserSecurityIdentifier(string serviceName)
    {
        var account = Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + serviceName, "ObjectName", null) as string;
        if (string.IsNullOrEmpty(account))
            return null;
        if (account.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
            return new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        // ".\user" names an account of this machine.
        if (account.StartsWith(".\\"))
            account = Environment.MachineName + account.Substring(1);
        return (SecurityIdentifier)new NTAccount(account).Translate(typeof(SecurityIdentifier));
    }
}

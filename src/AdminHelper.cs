/*
 * Checks whether the current Windows identity is in the built-in Administrators role. It can also
 * start a new copy of the same executable with the shell "runas" verb, which asks for elevation;
 * any failure to start is swallowed.
 */
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;

namespace GarveRa;

internal static class AdminHelper
{
    public static bool IsAdmin()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity)
            .IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static void RelaunchAsAdmin()
    {
        var psi = new ProcessStartInfo
        {
            FileName = Process.GetCurrentProcess().MainModule!.FileName,
            UseShellExecute = true,
            Verb = "runas"
        };
        try { Process.Start(psi); } catch { }
    }
}

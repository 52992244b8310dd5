using System.Windows.Forms;

namespace GarveRa;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // Without administrator rights an elevated copy is started and this one ends here.
        if (!AdminHelper.IsAdmin())
        {
            AdminHelper.RelaunchAsAdmin();
            return;
        }
        Application.EnableVisualStyles();
        Application.Run(new MainForm());
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace GarveRa;

/// <summary>
/// Holds the current palette and re-colours every registered window when the theme is switched.
/// </summary>
public static class ThemeManager
{
    private static readonly List<IThemeable> _targets = [];

    public static bool IsDark { get; private set; } = true;

    public static Color BG    => IsDark ? Color.FromArgb(24, 26, 31)    : Color.FromArgb(245, 246, 248);
    public static Color BG2   => IsDark ? Color.FromArgb(34, 37, 44)    : Color.FromArgb(230, 232, 236);
    public static Color BG3   => IsDark ? Color.FromArgb(58, 62, 72)    : Color.FromArgb(200, 204, 212);
    public static Color TEXT  => IsDark ? Color.FromArgb(230, 232, 236) : Color.FromArgb(28, 30, 36);
    public static Color GREEN => IsDark ? Color.FromArgb(76, 200, 110)  : Color.FromArgb(28, 140, 64);
    public static Color MUTED => IsDark ? Color.FromArgb(150, 156, 168) : Color.FromArgb(96, 102, 114);

    public static void Register(IThemeable target) => _targets.Add(target);

    /// <summary>
    /// Switches between dark and light; windows disposed since they registered are dropped first.
    /// </summary>
    public static void Toggle()
    {
        IsDark = !IsDark;
        _targets.RemoveAll(t => t is Control { IsDisposed: true });
        foreach (var t in _targets)
            t.ApplyTheme(IsDark);
    }
}

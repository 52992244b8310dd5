/*
 * Supplies the application icon, as an Icon for forms or as a bitmap at any pixel size. GetBitmap
 * tries four sources in turn: GarveRa.svg found by FindSvg, an embedded .svg resource, GarveRa.ico
 * scaled to the size, and last the Icon from Get. Get and FindSvg cache what they find in static
 * fields, so later calls skip the probes, while a miss is searched again on each call. Load
 * failures are swallowed, so callers get null rather than an exception.
 */
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace GarveRa;

/// <summary>Loads GarveRa.ico as an Icon or renders GarveRa.svg as a Bitmap.</summary>
internal static class IconHelper
{
    /// <summary>
    /// Cached result of Get; once set, every caller and every form passed to Apply shares this one
    /// Icon instance.
    /// </summary>
    private static Icon? _icon;
    private static string? _svgPath;

    /// <summary>
    /// Probes the base directory, the startup path and the current directory in that order, and
    /// caches the first path where the file exists.
    /// </summary>
    private static string? FindSvg()
    {
        if (_svgPath != null) return _svgPath;
        string[] paths = {
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarveRa.svg"),
            Path.Combine(Application.StartupPath, "GarveRa.svg"),
            Path.Combine(Directory.GetCurrentDirectory(), "GarveRa.svg")
        };
        foreach (var p in paths)
            if (File.Exists(p)) { _svgPath = p; return p; }
        return null;
    }

    /// <summary>Returns a Bitmap of the app icon rendered at the requested pixel size.</summary>
    public static Bitmap? GetBitmap(int size)
    {
        // Try SVG file first
        string? svgPath = FindSvg();
        if (svgPath != null)
        {
            try
            {
                var doc = Svg.SvgDocument.Open(svgPath);
                doc.Width  = new Svg.SvgUnit(Svg.SvgUnitType.Pixel, size);
                doc.Height = new Svg.SvgUnit(Svg.SvgUnitType.Pixel, size);
                return doc.Draw(size, size);
            }
            catch { /* fall through */ }
        }
        // Try embedded SVG resource
        try
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            // Only the first resource ending in .svg with a non-null stream is rendered; if it
            // fails to parse, the catch below ends the search instead of trying another resource.
            foreach (var n in asm.GetManifestResourceNames())
                if (n.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    using var stream = asm.GetManifestResourceStream(n);
                    if (stream == null) continue;
                    var doc = Svg.SvgDocument.Open<Svg.SvgDocument>(stream);
                    doc.Width  = new Svg.SvgUnit(Svg.SvgUnitType.Pixel, size);
                    doc.Height = new Svg.SvgUnit(Svg.SvgUnitType.Pixel, size);
                    return doc.Draw(size, size);
                }
        }
        catch { }
        // Fall back to ICO
        string[] icoPaths = {
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarveRa.ico"),
            Path.Combine(Application.StartupPath, "GarveRa.ico"),
        };
        // This fallback looks only in the base directory and the startup path, not in the current
        // directory as Get does.
        foreach (var p in icoPaths)
            if (File.Exists(p))
            {
                try {
                    // Icon picks the image in the file closest to size by size, which is then
                    // redrawn into a 32-bit ARGB bitmap so the result is exactly size pixels
                    // square with its alpha kept.
                    using var ico  = new Icon(p, size, size);
                    var bmp = new Bitmap(size, size, PixelFormat.Format32bppArgb);
                    using var g = Graphics.FromImage(bmp);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode     = SmoothingMode.AntiAlias;
                    g.PixelOffsetMode   = PixelOffsetMode.HighQuality;
                    g.CompositingQuality= CompositingQuality.HighQuality;
                    g.DrawImage(ico.ToBitmap(), 0, 0, size, size);
                    return bmp;
                } catch { }
            }
        // Last resort, which can also reach an embedded .ico resource; the bitmap comes at the
        // icon's own size, not the requested one.
        try { return Get()?.ToBitmap(); }
        catch { return null; }
    }

    /// <summary>
    /// Returns the cached icon, or loads GarveRa.ico from the same three directories FindSvg uses,
    /// then the first embedded resource ending in .ico; null when nothing loads.
    /// </summary>
    public static Icon? Get()
    {
        if (_icon != null) return _icon;
        try {
            // Try .ico files first
            string[] paths = {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarveRa.ico"),
                Path.Combine(Application.StartupPath, "GarveRa.ico"),
                Path.Combine(Directory.GetCurrentDirectory(), "GarveRa.ico"),
            };
            foreach (var p in paths)
                if (File.Exists(p)) { _icon = new Icon(p); return _icon; }
            // Try embedded .ico resource
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (var name in asm.GetManifestResourceNames())
            {
                if (!name.EndsWith(".ico", StringComparison.OrdinalIgnoreCase)) continue;
                using var s = asm.GetManifestResourceStream(name);
                // A null stream moves on to the next .ico resource.
                if (s != null) { _icon = new Icon(s); return _icon; }
            }
        } catch { }
        return null;
    }

    public static void Apply(Form form)
    {
        var ico = Get();
        // Without an icon the form keeps the one it already has.
        if (ico != null) form.Icon = ico;
    }
}

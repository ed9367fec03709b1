using System.Windows.Media;
using VeldaTro.Scotland.Portable.Library;

namespace VeldaTro.Scotland.Library
{
    /// <summary>
    /// The project's fonts for WPF. Settings hold sizes in points; WPF sizes are in device
    /// independent pixels of 1/96 inch, so they are scaled by 96/72.
    /// </summary>
    static public class WpfHandleProjectSettings
    {
        static public FontFamily GetFontFamilyGeneralWpf(ProjectSettings ps) => new FontFamily(ps.StrFontGeneral);

        static public double GetFontSizeGeneralScaledWpf(ProjectSettings ps) => ps.FontSizeGeneral * 96.0 / 72.0;

        static public FontFamily GetFontFamilyListViewWpf(ProjectSettings ps) => new FontFamily(ps.StrFontListView);

        static public double GetFontSizeListViewScaledWpf(ProjectSettings ps) => ps.FontSizeListView * 96.0 / 72.0;
    }
}

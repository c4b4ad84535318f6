// Stand-in for SukiUI's icon set, written from the callers here: a simple hand-drawn 24x24
// geometry for each name the app uses.
using Avalonia.Media;

namespace SukiUI.Content;

public static class Icons
{
    public static readonly Geometry Plus = Geometry.Parse("M11,4 H13 V11 H20 V13 H13 V20 H11 V13 H4 V11 H11 Z");
    public static readonly Geometry Minus = Geometry.Parse("M4,11 H20 V13 H4 Z");
    public static readonly Geometry Cross = Geometry.Parse("M5,6.4 L6.4,5 L12,10.6 L17.6,5 L19,6.4 L13.4,12 L19,17.6 L17.6,19 L12,13.4 L6.4,19 L5,17.6 L10.6,12 Z");
    public static readonly Geometry Cancel = Geometry.Parse("M12,2 A10,10 0 1 0 12,22 A10,10 0 1 0 12,2 Z M12,4 A8,8 0 0 1 18.3,16.9 L7.1,5.7 A8,8 0 0 1 12,4 Z M5.7,7.1 L16.9,18.3 A8,8 0 0 1 5.7,7.1 Z");
    public static readonly Geometry ChevronUp = Geometry.Parse("M4,14.6 L12,6.6 L20,14.6 L18.6,16 L12,9.4 L5.4,16 Z");
    public static readonly Geometry ChevronDown = Geometry.Parse("M5.4,8 L12,14.6 L18.6,8 L20,9.4 L12,17.4 L4,9.4 Z");
    public static readonly Geometry Menu = Geometry.Parse("M3,5 H21 V7 H3 Z M3,11 H21 V13 H3 Z M3,17 H21 V19 H3 Z");
    public static readonly Geometry Play = Geometry.Parse("M7,4 L20,12 L7,20 Z");
    public static readonly Geometry Star = Geometry.Parse("M12,2 L14.9,8.6 L22,9.3 L16.6,14 L18.2,21 L12,17.3 L5.8,21 L7.4,14 L2,9.3 L9.1,8.6 Z");
    public static readonly Geometry Export = Geometry.Parse("F1 M11,5 H13 V15 H11 Z M7,7 L12,2 L17,7 L15.6,8.4 L12,4.8 L8.4,8.4 Z M4,12 H6 V19 H18 V12 H20 V21 H4 Z");
    public static readonly Geometry Timer = Geometry.Parse("M12,2 A10,10 0 1 0 12,22 A10,10 0 1 0 12,2 Z M12,4 A8,8 0 1 1 12,20 A8,8 0 1 1 12,4 Z M11,7 H13 V12 H16 V14 H11 Z");
    public static readonly Geometry RunOnCloud = Geometry.Parse("M6.5,19 A4.5,4.5 0 0 1 6,10 A6,6 0 0 1 17.6,9 A5,5 0 0 1 18,19 Z");
    public static readonly Geometry MicrosoftWindows = Geometry.Parse("M3,3 H11 V11 H3 Z M13,3 H21 V11 H13 Z M3,13 H11 V21 H3 Z M13,13 H21 V21 H13 Z");
    public static readonly Geometry AppleMacOS = Geometry.Parse("M12,7 C9,5 4,6 4,12 C4,17 7,21 9,21 C10.5,21 11,20 12,20 C13,20 13.5,21 15,21 C17,21 20,17 20,12 C20,6 15,5 12,7 Z M12,6 C12,4 13.5,2.5 15.5,2 C15.5,4 14,5.5 12,6 Z");
}

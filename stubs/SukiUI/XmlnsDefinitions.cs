// Stand-in for SukiUI's XML namespace, written from the callers here: the XAML reaches the
// controls and the theme attached properties through "https://github.com/kikipoulet/SukiUI".
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/kikipoulet/SukiUI", "SukiUI.Controls")]
[assembly: XmlnsDefinition("https://github.com/kikipoulet/SukiUI", "SukiUI.Theme")]
[assembly: XmlnsDefinition("https://github.com/kikipoulet/SukiUI", "SukiUI.Content")]

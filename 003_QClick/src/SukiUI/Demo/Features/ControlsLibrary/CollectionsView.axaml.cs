using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using SukiUI.Content;
using SukiUI.Controls;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class CollectionsView : UserControl
{
    public CollectionsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds one list card: context menu first, then the Id, name, step, description and sync
    /// lines inside it.
    /// </summary>
    private static GlassCard CreateScenarioCard()
    {
        var card = new GlassCard
        {
            Margin = new Thickness(0),
            MinWidth = 200,
            MinHeight = 35,
            Padding = new Thickness(10, 2, 10, 2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            BorderThickness = new Thickness(4, 0, 0, 0),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            CornerRadius = new CornerRadius(1)
        };

        card.ContextMenu = CreateScenarioMenu();
        card.Content = CreateScenarioContent();
        return card;
    }

    private static ContextMenu CreateScenarioMenu()
    {
        var menu = new ContextMenu();
        menu.Items.Add(CreateCommandItem("Common_DuplicateScenario", "DoubleScript", Icons.Star));
        menu.Items.Add(CreateCommandItem("Common_DeleteScenario", "RemoveScript", Icons.Cross));
        menu.Items.Add(CreateCommandItem("Common_ExportScenario", "ExportScript", Icons.Export));
        menu.Items.Add(new Separator());

        var windowsItem = new MenuItem
        {
            Header = "Windows",
            Icon = CreateIcon(Icons.MicrosoftWindows)
        };
        windowsItem.Items.Add(CreateCommandItem("Common_RunNow", "RunWindowsWithoutScheduler", Icons.Play));
        windowsItem.Items.Add(CreateCommandItem("Common_RunScheduler", "RunWindowsWithScheduler", Icons.Timer));

        // Shown but disabled, so the entry appears without offering any command.
        var macItem = new MenuItem
        {
            Header = "MacOS",
            IsEnabled = false,
            Icon = CreateIcon(Icons.AppleMacOS)
        };

        var cloudItem = new MenuItem
        {
            Header = "Run On Cloud",
            Icon = CreateIcon(Icons.RunOnCloud)
        };
        cloudItem.Items.Add(windowsItem);
        cloudItem.Items.Add(macItem);
        menu.Items.Add(cloudItem);

        return menu;
    }

    private static MenuItem CreateCommandItem(string headerKey, string command, Geometry icon)
    {
        var item = new MenuItem
        {
            Icon = CreateIcon(icon)
        };
        // The command is looked up on the DataContext of the nearest ListBox in the logical tree,
        // not on the card's own item, so the hosting list's view model must expose a command with
        // this name.
        item[!MenuItem.CommandProperty] = new Binding("DataContext." + command)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ListBox),
                Tree = TreeType.Logical
            }
        };
        // The item's own Id is passed as the parameter, resolved against the DataContext the menu
        // inherits from the card.
        item[!MenuItem.CommandParameterProperty] = new Binding("Id");
        // A dynamic resource rather than a fixed string lets the header follow a change of the
        // loaded language resources.
        item[!MenuItem.HeaderProperty] = new DynamicResourceExtension(headerKey);
        return item;
    }

    private static PathIcon CreateIcon(Geometry data)
    {
        return new PathIcon
        {
            Width = 15,
            Height = 15,
            Data = data
        };
    }

    private static Grid CreateScenarioContent()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            VerticalAlignment = VerticalAlignment.Center
        };

        var idText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Margin = new Thickness(0, 0, 20, 0),
            MinWidth = 45,
            MaxWidth = 45,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(idText, 0);
        idText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiPrimaryColor");
        idText[!TextBlock.TextProperty] = new Binding("Id");
        grid.Children.Add(idText);

        // Negative spacing pulls the name and step lines closer than their line heights would
        // place them.
        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = -2
        };
        Grid.SetColumn(details, 1);

        var nameText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameText[!TextBlock.TextProperty] = new Binding("Name");
        details.Children.Add(nameText);

        var stepsText = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            VerticalAlignment = VerticalAlignment.Center
        };
        stepsText[!TextBlock.TextProperty] = new Binding("Steps.Count") { StringFormat = "({0} step)" };
        // ConverterParameter is the string "0" while Count is an int; this relies on Avalonia's
        // converter coercing the parameter before comparing, so zero-step scenarios hide the line.
        stepsText[!Visual.IsVisibleProperty] = new Binding("Steps.Count")
        {
            Converter = ObjectConverters.NotEqual,
            ConverterParameter = "0"
        };
        details.Children.Add(stepsText);

        var descriptionText = new TextBlock
        {
            FontSize = 10,
            Opacity = 0.5,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0)
        };
        descriptionText[!TextBlock.TextProperty] = new Binding("Description");
        descriptionText[!Visual.IsVisibleProperty] = new Binding("Description")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        };
        details.Children.Add(descriptionText);

        var syncText = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            Foreground = new ImmutableSolidColorBrush(0xFFFF0000u),
            Text = "(đang đồng bộ)",
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 2, 0, 0)
        };
        // The "!" prefix negates the bound value, so the red label shows only while IsSynced is
        // false.
        syncText[!Visual.IsVisibleProperty] = new Binding("!IsSynced");
        details.Children.Add(syncText);

        grid.Children.Add(details);
        return grid;
    }
}

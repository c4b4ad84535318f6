/*
 * Builds the item templates for the scenario list and the step list in code, fills the action
 * combo box, and passes edits made in the two editor panels to the view model. Each scenario and
 * step card gets a context menu whose items bind to commands on the enclosing ListBox's
 * DataContext. Scenario items pass the item's Id as the command parameter, and step items pass its
 * Code. Routed edit events caught on the editors are merged by OnEdited into one
 * background-priority call to StepChanged. Step cards show the index, name, description and error
 * text, plus an image preview and a circular crop of a capture around a point.
 */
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
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using System;
using System.ComponentModel;
using Avalonia.Media.Imaging;
using QClick.Models;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class CollectionsView : UserControl
{
    /// <summary>
    /// The templates ignore the item they receive, so every card is built the same way and takes
    /// all of its values from bindings on its DataContext.
    /// </summary>
    public CollectionsView()
    {
        InitializeComponent();
        // CreateScenarioCard is static, so the scenario template needs nothing from this view
        // instance.
        ScenarioList.ItemTemplate = new FuncDataTemplate<QScript>((_, _) => CreateScenarioCard());
        // BuildStepItem is an instance method because it looks up InvertValueConverter through
        // this view's resources.
        StepList.ItemTemplate = new FuncDataTemplate<Step>((_, _) => BuildStepItem());
        // One entry per StepActions member in its order (the editor binds SelectedIndex to it).
        foreach (var action in Enum.GetValues<QClick.Enums.StepActions>())
            ActionBox.Items.Add(new ComboBoxItem { [!ContentProperty] = new DynamicResourceExtension($"Action_{action}") });
        // Whenever the title box turns visible, it takes keyboard focus and selects its whole
        // text.
        TitleBox.PropertyChanged += (_, e) =>
        {
            if (e.Property == IsVisibleProperty && TitleBox.IsVisible)
            {
                TitleBox.Focus();
                TitleBox.SelectAll();
            }
        };
        // The handlers sit on the two editor containers, so the text, selection, toggle and
        // numeric value events bubbling up from any field inside them all reach OnEdited.
        foreach (var editor in new Control[] { ScenarioEditor, StepEditor })
        {
            editor.AddHandler(TextBox.TextChangedEvent, OnEdited);
            editor.AddHandler(SelectingItemsControl.SelectionChangedEvent, OnEdited);
            editor.AddHandler(ToggleButton.IsCheckedChangedEvent, OnEdited);
            editor.AddHandler(NumericUpDown.ValueChangedEvent, OnEdited);
        }
    }

    /// <summary>
    /// True while a StepChanged call is queued but has not started yet; edit events arriving in
    /// that window are dropped.
    /// </summary>
    private bool _editSeen;

    /// <summary>
    /// The scenario and the step tell no changes of their own: after an edit in their fields (once
    /// the bindings have written it into them) the view model shows and saves it.
    /// </summary>
    private void OnEdited(object? sender, RoutedEventArgs e)
    {
        // If the DataContext is not a CollectionsViewModel, the edit is ignored and the flag stays
        // unset.
        if (_editSeen || DataContext is not CollectionsViewModel viewModel)
            return;
        _editSeen = true;
        // Background priority runs the call after pending work at higher priorities. For example,
        // two TextChanged events from fast typing post one call, because the second event finds
        // the flag already set.
        Dispatcher.UIThread.Post(async () =>
        {
            // The flag is cleared before the await, so an edit made while StepChanged runs queues
            // another call.
            _editSeen = false;
            await viewModel.StepChanged();
        }, DispatcherPriority.Background);
    }

    /// <summary>
    /// The background's alpha byte is zero, so the card is fully transparent, and only its 4-unit
    /// left border is drawn.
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

        // Each card gets its own menu, so the menu's items inherit that card's scenario as their
        // DataContext.
        card.ContextMenu = CreateScenarioMenu();
        card.Content = CreateScenarioContent();
        return card;
    }

    /// <summary>
    /// The menu holds three scenario commands, a separator, and a "Run On Cloud" submenu that
    /// contains a Windows submenu with two run commands and a disabled MacOS entry.
    /// </summary>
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

        // This item has no children and no command and is created disabled.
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

    /// <summary>
    /// The command path is "DataContext." plus the name, so "RemoveScript" resolves to
    /// DataContext.RemoveScript on the nearest ListBox ancestor in the logical tree. The parameter
    /// is the scenario's Id.
    /// </summary>
    private static MenuItem CreateCommandItem(string headerKey, string command, Geometry icon)
    {
        var item = new MenuItem
        {
            Icon = CreateIcon(icon)
        };
        item[!MenuItem.CommandProperty] = new Binding("DataContext." + command)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ListBox),
                Tree = TreeType.Logical
            }
        };
        item[!MenuItem.CommandParameterProperty] = new Binding("Id");
        // The header comes from a dynamic resource, so it updates when the resource with that key
        // changes.
        item[!MenuItem.HeaderProperty] = new DynamicResourceExtension(headerKey);
        return item;
    }

    /// <summary>
    /// Every menu icon in this view uses the same 15x15 size.
    /// </summary>
    private static PathIcon CreateIcon(Geometry data)
    {
        return new PathIcon
        {
            Width = 15,
            Height = 15,
            Data = data
        };
    }

    /// <summary>
    /// The id goes in column 0 with its width fixed at 45, so titles start at the same x in every
    /// card. The details fill column 1.
    /// </summary>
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

        // A negative spacing pulls the stacked text lines slightly closer together.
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
        nameText[!TextBlock.TextProperty] = new Binding("Title");
        details.Children.Add(nameText);

        var stepsText = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            VerticalAlignment = VerticalAlignment.Center
        };
        // With three steps, Count 3 formats to "(3 step)".
        stepsText[!TextBlock.TextProperty] = new Binding("Steps.Count") { StringFormat = "({0} step)" };
        // ConverterParameter is the int 0, as Count is, so zero-step scenarios hide the line.
        stepsText[!Visual.IsVisibleProperty] = new Binding("Steps.Count")
        {
            Converter = ObjectConverters.NotEqual,
            ConverterParameter = 0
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
        // The description line is hidden when Description is null or empty, so it takes no space.
        descriptionText[!Visual.IsVisibleProperty] = new Binding("Description")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        };
        details.Children.Add(descriptionText);

        // A fixed red label with its text set in code, shown as a warning line under the details.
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
        // The "!" negates the bound value, so the label is visible only while IsSynced is false.
        syncText[!Visual.IsVisibleProperty] = new Binding("!IsSynced");
        details.Children.Add(syncText);

        grid.Children.Add(details);
        return grid;
    }

    /// <summary>
    /// The card sits inside a StackPanel root, which is what the template returns.
    /// </summary>
    private Control BuildStepItem()
    {
        var root = new StackPanel();

        var card = new GlassCard();
        root.Children.Add(card);

        // These items run commands on the step list's view model and pass the step's Code as the
        // parameter; see CreateStepMenuItem.
        var menu = new ContextMenu();
        menu.Items.Add(CreateStepMenuItem("AddNewStepCommand", "Common_AddNewStep", Icons.Plus));
        menu.Items.Add(CreateStepMenuItem("DeleteStepCommand", "Common_DeleteStep", Icons.Cross));
        menu.Items.Add(new Separator());
        menu.Items.Add(CreateStepMenuItem("DuplicateStepCommand", "Common_DuplicateStep", Icons.Star));
        menu.Items.Add(CreateStepMenuItem("Multiply5StepCommand", "Common_Multiply5Step", Icons.Star));
        menu.Items.Add(CreateStepMenuItem("MoveStepUpCommand", "Common_MoveStepUp", Icons.ChevronUp));
        menu.Items.Add(CreateStepMenuItem("MoveStepDownCommand", "Common_MoveStepDown", Icons.ChevronDown));
        card.ContextMenu = menu;

        // Column 0 holds the index badge, column 1 the text, and column 2 the previews aligned to
        // the right.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            VerticalAlignment = VerticalAlignment.Center,
            MinHeight = 32,
            Margin = new Thickness(5)
        };
        card.Content = grid;

        // Step number badge
        var indexBadge = new Border
        {
            Width = 26,
            Height = 26,
            Margin = new Thickness(0, 0, 15, 0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(13),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(indexBadge, 0);
        // SukiPrimaryColor is passed through ToBrush, so a Color resource becomes a brush the
        // border can use.
        indexBadge.Bind(Border.BorderBrushProperty, indexBadge.GetResourceObservable("SukiPrimaryColor", ToBrush));

        var indexText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The badge shows StepIndex from the step.
        indexText.Bind(TextBlock.TextProperty, new Binding("StepIndex"));
        indexText.Bind(TextBlock.ForegroundProperty, indexText.GetResourceObservable("SukiPrimaryColor", ToBrush));
        indexBadge.Child = indexText;
        grid.Children.Add(indexBadge);

        // Name, description and error text
        var textPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 0
        };
        Grid.SetColumn(textPanel, 1);

        var nameText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The first line shows StepActionName, trimmed with an ellipsis instead of wrapping.
        nameText.Bind(TextBlock.TextProperty, new Binding("StepActionName"));
        textPanel.Children.Add(nameText);

        var descriptionText = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 2, 0, 0)
        };
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
        descriptionText.Bind(Visual.IsVisibleProperty, new Binding("Description") { Converter = StringConverters.IsNotNullOrEmpty });
        textPanel.Children.Add(descriptionText);

        var errorText = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            Foreground = Brushes.Red,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 2, 0, 0)
        };
        // The error line takes its text from StepIsEnableText and is always drawn in red.
        errorText.Bind(TextBlock.TextProperty, new Binding("StepIsEnableText"));
        // The error line is likewise shown only for a non-empty StepIsEnableText.
        errorText.Bind(Visual.IsVisibleProperty, new Binding("StepIsEnableText") { Converter = StringConverters.IsNotNullOrEmpty });
        textPanel.Children.Add(errorText);

        grid.Children.Add(textPanel);

        // Previews
        var previewPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 10
        };
        Grid.SetColumn(previewPanel, 2);

        // A 45x32 rounded frame. UniformToFill with ClipToBounds fills the frame and crops
        // whatever overflows.
        var imageBorder = new Border
        {
            Width = 45,
            Height = 32,
            ClipToBounds = true,
            CornerRadius = new CornerRadius(4),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1)
        };
        // The frame's border brush follows the SukiControlBorderBrush resource, converted through
        // ToBrush.
        imageBorder.Bind(Border.BorderBrushProperty, imageBorder.GetResourceObservable("SukiControlBorderBrush", ToBrush));
        // The image frame is hidden when ConfigDataIMG is null, so the capture preview is not pushed
        // aside by an empty box.
        imageBorder.Bind(Visual.IsVisibleProperty, new Binding("ConfigDataIMG") { Converter = ObjectConverters.IsNotNull });

        var stepImage = new Image { Stretch = Stretch.UniformToFill };
        stepImage.Bind(Image.SourceProperty, new Binding("ConfigDataIMG"));
        imageBorder.Child = stepImage;
        previewPanel.Children.Add(imageBorder);

        // A 40x40 frame with a corner radius of 20 draws as a circle for the capture crop.
        var captureBorder = new Border
        {
            Width = 40,
            Height = 40,
            ClipToBounds = true,
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(20),
            BorderThickness = new Thickness(1),
            BoxShadow = BoxShadows.Parse("0 2 5 0 #40000000")
        };
        captureBorder.Bind(Border.BorderBrushProperty, captureBorder.GetResourceObservable("SukiControlBorderBrush", ToBrush));
        // The capture frame is shown only when CacheStepCodeInputData is not null.
        captureBorder.Bind(Visual.IsVisibleProperty, new Binding("CacheStepCodeInputData") { Converter = ObjectConverters.IsNotNull });

        // The canvas gives the image a positioned space the same size as the frame, so the offset
        // transform below can move it.
        var captureCanvas = new Canvas { Width = 40, Height = 40 };

        // Stretch None keeps the capture at its own pixel size, so ConfigDataPoint stays in the
        // image's coordinates.
        var captureImage = new Image { Stretch = Stretch.None };
        captureImage.Bind(Image.SourceProperty, new Binding("CacheStepCodeInputData"));

        var clip = new EllipseGeometry { RadiusX = 20, RadiusY = 20 };
        // The clip is centred on ConfigDataPoint in the image's own coordinates, so a 20-unit
        // circle is cut around that point of the capture, matching the 40x40 border. The geometry
        // and the transform below have no DataContext of their own: they read the image's (the step).
        clip.Bind(EllipseGeometry.CenterProperty, new Binding("DataContext.ConfigDataPoint") { Source = captureImage });
        captureImage.Clip = clip;

        // If the resource is missing or is not an IValueConverter, the cast yields null and the
        // two offsets below bind without a converter.
        var invertConverter = this.FindResource("InvertValueConverter") as IValueConverter;
        var translate = new TranslateTransform();
        // ConfigDataPoint.X and Y pass through the converter with the parameter "20", half the
        // 40-unit frame, and the results offset the image inside the canvas.
        translate.Bind(TranslateTransform.XProperty, new Binding("DataContext.ConfigDataPoint.X") { Source = captureImage, Converter = invertConverter, ConverterParameter = "20" });
        translate.Bind(TranslateTransform.YProperty, new Binding("DataContext.ConfigDataPoint.Y") { Source = captureImage, Converter = invertConverter, ConverterParameter = "20" });
        // The translation moves the clipped image within the canvas, and the 40x40 border crops
        // it.
        captureImage.RenderTransform = translate;

        captureCanvas.Children.Add(captureImage);
        captureBorder.Child = captureCanvas;
        previewPanel.Children.Add(captureBorder);

        grid.Children.Add(previewPanel);

        return root;
    }

    /// <summary>
    /// Unlike CreateCommandItem, this takes the command name first and the header key second, and
    /// it binds its parameter to Code instead of Id.
    /// </summary>
    private static MenuItem CreateStepMenuItem(string commandName, string headerKey, Geometry icon)
    {
        var item = new MenuItem
        {
            Icon = new PathIcon { Width = 15, Height = 15, Data = icon }
        };
        // A menu item's DataContext is the step, so the command is read from the enclosing
        // ListBox's DataContext instead (through the logical tree: the open menu's visual tree ends
        // at its popup). The step's Code is passed as the parameter.
        item.Bind(MenuItem.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox), Tree = TreeType.Logical }
        });
        item.Bind(MenuItem.CommandParameterProperty, new Binding("Code"));
        // GetResourceObservable gives the header a live link to the resource, so it updates when
        // the resource under headerKey changes.
        item.Bind(MenuItem.HeaderProperty, item.GetResourceObservable(headerKey));
        return item;
    }

    /// <summary>
    /// A Color resource becomes an immutable solid brush. Any other value, including an existing
    /// brush or null, is returned unchanged.
    /// </summary>
    private static object? ToBrush(object? value) =>
        value is Color color ? new ImmutableSolidColorBrush(color) : value;
}

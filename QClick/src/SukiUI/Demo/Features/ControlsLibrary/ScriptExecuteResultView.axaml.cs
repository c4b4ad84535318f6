/*
 * Builds, in code, a two-column view of script run history. The left column lists the runs, under
 * a header with their count and total size and a menu button that deletes all of them. The right
 * column is a card with details of the selected run. The list's selection is two-way bound to
 * SelectedScriptsResult, and every detail row, status bar and action title reads from that
 * property. The helper methods below build the repeated status bars, rows and buttons.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using QClick.Enums;
using SukiUI.Content;
using SukiUI.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Collections;
using System.Runtime.CompilerServices;

namespace SukiUI.Demo.Features.ControlsLibrary;
/// <summary>
/// Interaction logic for ScriptExecuteResultView.xaml
/// </summary>
public partial class ScriptExecuteResultView : UserControl
{
    public ScriptExecuteResultView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// One history card; the list's item template.
    /// </summary>
    private static Control CreateHistoryItem() => (Control)HistoryCard.Build(null);

    /// <summary>
    /// The converter is looked up once, before the tree is built, and shared by every status bar.
    /// The button's click behavior calls Open on its own ContextMenu, so a normal left click also
    /// shows the delete-all menu. The name scope is attached and completed only after Content is
    /// set.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Resources.Add("PropertyGridTemplateSelector", CreatePropertyGridTemplateSelector());
        Resources.Add("InvertValueConverter", CreateInvertValueConverter());

        var enumToBoolConverter = FindConverter("EnumToBoolConverter");

        var historyMenuButton = new Button
        {
            Name = "AddScriptBtn",
            [Grid.ColumnProperty] = 1,
            Classes = { "Basic" },
            ContextMenu = new ContextMenu
            {
                Items =
                {
                    new MenuItem
                    {
                        [!MenuItem.HeaderProperty] = new DynamicResourceExtension("Common_DeleteAllHistory"),
                        [!MenuItem.CommandProperty] = new Binding("DeleteAllHistoryCommand"),
                        Icon = new PathIcon { Width = 13, Height = 13, Data = Icons.Minus }
                    }
                }
            },
            Content = new PathIcon { Width = 12, Height = 12, Data = Icons.Menu }
        };
        nameScope.Register("AddScriptBtn", historyMenuButton);

        Interaction.GetBehaviors(historyMenuButton).Add(new EventTriggerBehavior
        {
            EventName = "Click",
            Actions =
            {
                new CallMethodAction
                {
                    [!CallMethodAction.TargetObjectProperty] = new Binding("ContextMenu") { Source = historyMenuButton },
                    MethodName = "Open"
                }
            }
        });

        Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children =
            {
                new Grid
                {
                    [Grid.ColumnProperty] = 0,
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Width = 520,
                    [!Panel.BackgroundProperty] = new DynamicResourceExtension("SukiBackground"),
                    Children =
                    {
                        new Border
                        {
                            [Grid.RowProperty] = 0,
                            Padding = new Thickness(15, 20, 15, 10),
                            [!Border.BorderBrushProperty] = new DynamicResourceExtension("SukiControlBorderBrush"),
                            BorderThickness = new Thickness(0, 0, 0, 1),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                Children =
                                {
                                    new StackPanel
                                    {
                                        [Grid.ColumnProperty] = 0,
                                        Spacing = 2,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                [!TextBlock.TextProperty] = new DynamicResourceExtension("Common_AllHistory"),
                                                FontSize = 15,
                                                FontWeight = FontWeight.Bold
                                            },
                                            new StackPanel
                                            {
                                                Orientation = Orientation.Horizontal,
                                                Spacing = 8,
                                                Children =
                                                {
                                                    new TextBlock
                                                    {
                                                        Text = "Top Last 100 History",
                                                        FontSize = 12,
                                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiLowText"),
                                                        Opacity = 0.7
                                                    },
                                                    new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("HistoryCountText"),
                                                        FontSize = 12,
                                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiLowText"),
                                                        Opacity = 0.7
                                                    }
                                                    ,new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("TotalHistorySizeText"),
                                                        FontSize = 12,
                                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiLowText"),
                                                        Opacity = 0.7
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    historyMenuButton
                                }
                            }
                        },
                        new ListBox
                        {
                            [Grid.RowProperty] = 1,
                            MinWidth = 520,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Histories"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedScriptsResult"),
                            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                            ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateHistoryItem())
                        }
                    }
                },
                new Grid
                {
                    [Grid.ColumnProperty] = 1,
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Children =
                    {
                        new ScrollViewer
                        {
                            [Grid.RowProperty] = 1,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            Content = new WrapPanel
                            {
                                Classes = { "PageContainer" },
                                VerticalAlignment = VerticalAlignment.Top,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Children =
                                {
                                    new GlassCard
                                    {
                                        Width = 670,
                                        Content = new ScrollViewer
                                        {
                                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                            Content = new DockPanel
                                            {
                                                VerticalAlignment = VerticalAlignment.Top,
                                                Children =
                                                {
                                                    new StackPanel
                                                    {
                                                        Margin = new Thickness(5, 0, 5, 0),
                                                        Children =
                                                        {
                                                            new StackPanel
                                                            {
                                                                Margin = new Thickness(20, 0, 4, 0),
                                                                Spacing = 6,
                                                                Children =
                                                                {
                                                                    new Panel
                                                                    {
                                                                        Margin = new Thickness(0, 10, 0, 25),
                                                                        Children =
                                                                        {
                                                                            new TextBlock
                                                                            {
                                                                                [!TextBlock.TextProperty] = new Binding("SelectedScriptsResult.ScriptTitle"),
                                                                                FontWeight = FontWeight.Bold,
                                                                                VerticalAlignment = VerticalAlignment.Center
                                                                            }
                                                                        }
                                                                    },
                                                                    new Separator
                                                                    {
                                                                        Height = 1,
                                                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("SukiBorderBrush"),
                                                                        Opacity = 0.4
                                                                    },
                                                                    new Panel
                                                                    {
                                                                        Margin = new Thickness(0, 10, 0, 40),
                                                                        Children =
                                                                        {
                                                                            CreateStatusInfoBar("StatusProcessing", ScriptExecuteResultStatus.Processing, null, enumToBoolConverter),
                                                                            CreateStatusInfoBar("StatusSuccess", ScriptExecuteResultStatus.Success, NotificationType.Success, enumToBoolConverter),
                                                                            CreateStatusInfoBar("StatusError", ScriptExecuteResultStatus.Fail, NotificationType.Error, enumToBoolConverter),
                                                                            CreateStatusInfoBar("StatusPending", ScriptExecuteResultStatus.InQueue, NotificationType.Warning, enumToBoolConverter),
                                                                            CreateStatusInfoBar("StatusCancel", ScriptExecuteResultStatus.Cancel, NotificationType.Warning, enumToBoolConverter)
                                                                        }
                                                                    },
                                                                    CreateDetailRow(CreateResourceLabel("LblSchedulerAt"), "SchedulerAtText"),
                                                                    CreateDetailRow(CreateResourceLabel("LblStartTime"), "StartAtText"),
                                                                    CreateDetailRow(CreateResourceLabel("LblNotes"), "Message"),
                                                                    CreateDetailRow(CreateResourceLabel("LblEndTime"), "FinalAtText"),
                                                                    CreateDetailRow(CreateResourceLabel("LblTotalDuration"), "TotalTimeExecuteText"),
                                                                    CreateDetailRow(CreateResourceLabel("LblTotalStepsConfig"), "TotalStep"),
                                                                    CreateDetailRow(CreateResourceLabel("LblTotalStepsActual"), "TotalStepExecute"),
                                                                    CreateDetailRow(CreateResourceLabel("LblScriptID"), "ScriptReferenceID"),
                                                                    CreateDetailRow(CreateResourceLabel("LblShortCode"), "ScriptCode"),
                                                                    CreateDetailRow(new TextBlock { Text = "Token" }, "Token"),
                                                                    CreateDetailRow(CreateResourceLabel("LblSizeHistory"), "SizeInBytesText"),
                                                                    new UniformGrid
                                                                    {
                                                                        Columns = 2,
                                                                        Margin = new Thickness(0, 20, 0, 20),
                                                                        Children =
                                                                        {
                                                                            CreateActionButton("ScreenshotCommand", "BtnScreenshot", new Thickness(0, 0, 5, 0)),
                                                                            CreateActionButton("LogsDetailCommand", "BtnLogsDetail", new Thickness(5, 0, 0, 0))
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Looks in this control's resources first, then in the application's resources. It returns
    /// null if the key is missing or the value is not an IValueConverter.
    /// </summary>
    private IValueConverter? FindConverter(string key) =>
        (this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key)) as IValueConverter;

    /// <summary>
    /// Builds one of several stacked bars; each bar's visibility goes through the converter with
    /// its own status as the parameter, so which bar shows depends on SelectedScriptsResult.Status
    /// (none without a selected run).
    /// </summary>
    private static InfoBar CreateStatusInfoBar(string titleKey, ScriptExecuteResultStatus status, NotificationType? severity, IValueConverter? converter)
    {
        // FallbackValue false keeps the bar hidden when the path cannot resolve, for example when
        // nothing is selected.
        var infoBar = new InfoBar
        {
            [!InfoBar.TitleProperty] = new DynamicResourceExtension(titleKey),
            [!Visual.IsVisibleProperty] = new Binding("SelectedScriptsResult.Status")
            {
                Converter = converter,
                ConverterParameter = status,
                FallbackValue = false
            },
            IsClosable = false
        };

        // A null severity leaves the InfoBar's default, which is how the Processing bar is built.
        if (severity is { } value)
            infoBar.Severity = value;

        return infoBar;
    }

    private static TextBlock CreateResourceLabel(string resourceKey) => new()
    {
        [!TextBlock.TextProperty] = new DynamicResourceExtension(resourceKey)
    };

    private static Panel CreateDetailRow(TextBlock label, string valuePath)
    {
        // Styling is applied here, so callers can pass either a resource-backed label or a literal
        // one like the Token label.
        label.VerticalAlignment = VerticalAlignment.Center;
        label.HorizontalAlignment = HorizontalAlignment.Left;
        label.FontWeight = FontWeight.Normal;
        label[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiLowText");

        // The value path sits under SelectedScriptsResult, so every row updates when the selection
        // changes.
        return new Panel
        {
            Children =
            {
                label,
                new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    [!TextBlock.TextProperty] = new Binding($"SelectedScriptsResult.{valuePath}"),
                    FontWeight = FontWeight.Normal,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiLowText")
                }
            }
        };
    }

    /// <summary>
    /// The button passes its ancestor Window as the command parameter. The "!IsRunning" binding
    /// negates the flag, hiding the button while IsRunning is true.
    /// </summary>
    private static Button CreateActionButton(string commandPath, string contentKey, Thickness margin) => new()
    {
        [!Button.CommandProperty] = new Binding(commandPath),
        [!Button.CommandParameterProperty] = new Binding
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        },
        [!Visual.IsVisibleProperty] = new Binding("!IsRunning"),
        Margin = margin,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Center,
        [!ContentControl.ContentProperty] = new DynamicResourceExtension(contentKey)
    };

    /// <summary>
    /// Registered under "PropertyGridTemplateSelector" in InitializeComponent.
    /// </summary>
    private static object CreatePropertyGridTemplateSelector()
    {
        return new PropertyGridTemplateSelector { UseSukiHost = true };
    }

    private static object CreateInvertValueConverter()
    {
        return new InvertValueConverter();
    }
}

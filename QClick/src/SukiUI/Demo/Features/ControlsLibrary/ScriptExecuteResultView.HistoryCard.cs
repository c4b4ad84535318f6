/*
 * Builds, in code rather than markup, the visual for one script-run history entry: a glass card
 * with a right-click menu and a grid of bound text. The one static builder returns the finished
 * card typed as a plain object. Text, colours and menu visibility bind to the entry's DataContext.
 * The menu commands bind to the hosting list's view model and get the entry's ID as their
 * parameter. Each call creates a new, independent tree, and nothing is cached between calls.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using SukiUI.Content;
using SukiUI.Controls;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class ScriptExecuteResultView : UserControl
{
    private partial class HistoryCard
    {
        /// <summary>
        /// Builds one result card per list item; every binding without a RelativeSource resolves
        /// against the item's own DataContext, so the item must expose ScriptCode, ScriptTitle,
        /// StartAtText, TotalTimeExecuteText, Source, StatusColor, StatusName, IsShowCancelTask and ID.
        /// </summary>
        public static object Build(IServiceProvider serviceProvider)
        {
            // Only the left border has thickness (4 units), and the background's alpha byte is
            // zero, so the card shows its glass surface with a left accent strip. The border brush
            // is not set here.
            var card = new GlassCard
            {
                Margin = new Thickness(0, 0, 0, 0),
                MinWidth = 350.0,
                MinHeight = 35.0,
                Padding = new Thickness(10, 2, 10, 2),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                BorderThickness = new Thickness(4, 0, 0, 0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                CornerRadius = new CornerRadius(1, 1, 1, 1)
            };

            // Each card gets its own menu, so the menu items share that card's DataContext. This
            // is what lets Binding("ID") pass this entry's identifier to the commands.
            var contextMenu = new ContextMenu();
            card.ContextMenu = contextMenu;

            // The command is looked up on the enclosing ListBox's DataContext rather than on the
            // item (through the logical tree: the menu's popup is outside the list's visuals), so this view only works when hosted inside a ListBox whose view model has
            // DeleteHistoryCommand; outside one the binding finds no source and the item does
            // nothing.
            var deleteItem = new MenuItem
            {
                [!MenuItem.CommandProperty] = new Binding("DataContext.DeleteHistoryCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox), Tree = TreeType.Logical }
                },
                [!MenuItem.CommandParameterProperty] = new Binding("ID"),
                [!MenuItem.HeaderProperty] = new DynamicResourceExtension("Common_DeleteHistory"),
                Icon = new PathIcon { Width = 15.0, Height = 15.0, Data = Icons.Cross }
            };
            // Items appear in the order they are added, so delete is always the first entry.
            contextMenu.Items.Add(deleteItem);

            // Visible only while IsShowCancelTask is true, so cancellation cannot be requested for a
            // finished entry.
            var cancelItem = new MenuItem
            {
                [!Visual.IsVisibleProperty] = new Binding("IsShowCancelTask"),
                [!MenuItem.CommandProperty] = new Binding("DataContext.RequestCancelTaskCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox), Tree = TreeType.Logical }
                },
                [!MenuItem.CommandParameterProperty] = new Binding("ID"),
                [!MenuItem.HeaderProperty] = new DynamicResourceExtension("Common_RequestCancelTask"),
                Icon = new PathIcon { Width = 15.0, Height = 15.0, Data = Icons.Cancel }
            };
            // When IsShowCancelTask is false this item is hidden, and the menu shows delete alone.
            contextMenu.Items.Add(cancelItem);

            // The middle star column takes whatever width the auto columns leave. Long titles are
            // therefore trimmed there instead of widening the card.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                },
                VerticalAlignment = VerticalAlignment.Center
            };
            // The grid becomes the card's single content, and every text element below is added
            // inside it.
            card.Content = grid;

            // MinWidth equals MaxWidth, so the code column is exactly 45 units wide whatever the
            // code's length. With the 20-unit right margin it reserves 65 units, which keeps
            // titles aligned across cards.
            grid.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 0,
                FontSize = 11.0,
                FontWeight = FontWeight.Bold,
                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SukiPrimaryColor"),
                [!TextBlock.TextProperty] = new Binding("ScriptCode"),
                Margin = new Thickness(0, 0, 20, 0),
                MinWidth = 45.0,
                MaxWidth = 45.0,
                VerticalAlignment = VerticalAlignment.Center
            });

            var detailsPanel = new StackPanel
            {
                [Grid.ColumnProperty] = 1,
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = -2.0
            };
            grid.Children.Add(detailsPanel);

            // CharacterEllipsis cuts a title that overflows the star column and ends it with an
            // ellipsis.
            detailsPanel.Children.Add(new TextBlock
            {
                FontSize = 14.0,
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.TextProperty] = new Binding("ScriptTitle"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            });

            // This row lays out start time, duration and source side by side, 8 units apart, under
            // the title.
            var infoPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8.0
            };
            detailsPanel.Children.Add(infoPanel);

            infoPanel.Children.Add(new TextBlock
            {
                FontSize = 11.0,
                Opacity = 0.6,
                [!TextBlock.TextProperty] = new Binding("StartAtText"),
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            });
            // The separators are fixed text, not bound. Their opacity of 0.3 against the values'
            // 0.6 lets them recede behind the data.
            infoPanel.Children.Add(new TextBlock { Text = "|", FontSize = 11.0, Opacity = 0.3, VerticalAlignment = VerticalAlignment.Center });
            infoPanel.Children.Add(new TextBlock
            {
                FontSize = 11.0,
                Opacity = 0.6,
                [!TextBlock.TextProperty] = new Binding("TotalTimeExecuteText"),
                VerticalAlignment = VerticalAlignment.Center
            });
            infoPanel.Children.Add(new TextBlock { Text = "|", FontSize = 11.0, Opacity = 0.3, VerticalAlignment = VerticalAlignment.Center });
            infoPanel.Children.Add(new TextBlock
            {
                FontSize = 11.0,
                Opacity = 0.6,
                [!TextBlock.TextProperty] = new Binding("Source"),
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            });

            // Colour comes from the item's StatusColor, so the outcome colouring is decided by the
            // view model, not by this view.
            detailsPanel.Children.Add(new TextBlock
            {
                FontSize = 11.0,
                Opacity = 0.6,
                [!TextBlock.ForegroundProperty] = new Binding("StatusColor"),
                [!TextBlock.TextProperty] = new Binding("StatusName"),
                TextWrapping = TextWrapping.NoWrap,
                FontWeight = FontWeight.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 2, 0, 0)
            });

            // The card is returned with its context menu already attached, so the caller needs no
            // further wiring.
            return card;
        }
    }
}

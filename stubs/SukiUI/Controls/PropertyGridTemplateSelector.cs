// Stand-in for SukiUI's property grid editors, written from the callers here: PropertyGrid's
// DataTemplates pick a view for each category and an editor for each property type.
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using SukiUI.Dialogs;

namespace SukiUI.Controls;

public class PropertyGridTemplateSelector : IDataTemplate
{
    /// <summary>
    /// Nested objects open in a dialog over the app window when true, in a window of their own
    /// when false.
    /// </summary>
    public bool UseSukiHost { get; set; }

    public bool Match(object data) => data is CategoryViewModel or PropertyViewModel;

    public Control Build(object data) => data switch
    {
        CategoryViewModel category => new StackPanel
        {
            Children =
            {
                new TextBlock { Text = category.DisplayName, FontSize = 15, FontWeight = FontWeight.Bold, Margin = new Thickness(4, 14, 4, 2) },
                new ItemsControl { ItemsSource = category.Properties }
            }
        },
        PropertyViewModel property => new Grid
        {
            Classes = { "Row" },
            ColumnDefinitions = new ColumnDefinitions("*,12,Auto"),
            Children = { new TextBlock { Classes = { "Label" } }, BuildEditor(property) }
        },
        _ => null
    };

    private Control BuildEditor(PropertyViewModel property)
    {
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var value = new Binding(nameof(PropertyViewModel.Value));
        Control editor = Type.GetTypeCode(type) switch
        {
            _ when type.IsEnum => new ComboBox { ItemsSource = Enum.GetValues(type), [!SelectingItemsControl.SelectedItemProperty] = value },
            TypeCode.String => new TextBox { [!TextBox.TextProperty] = value, IsReadOnly = property.IsReadOnly },
            TypeCode.Boolean => new CheckBox { IsThreeState = type != property.PropertyType, [!ToggleButton.IsCheckedProperty] = value },
            TypeCode.DateTime => new CalendarDatePicker { [!CalendarDatePicker.SelectedDateProperty] = value },
            >= TypeCode.SByte and <= TypeCode.Decimal => new NumericUpDown
            {
                Classes = { "NumberSelector" },
                FormatString = Type.GetTypeCode(type) <= TypeCode.UInt64 ? "0" : "",
                Increment = 1
            },
            _ when type == typeof(DateTimeOffset) => new DatePicker { [!DatePicker.SelectedDateProperty] = value },
            _ when typeof(INotifyPropertyChanged).IsAssignableFrom(type) => BuildNestedEditor(property, type),
            _ => new TextBlock { [!TextBlock.TextProperty] = value, VerticalAlignment = VerticalAlignment.Center }
        };
        if (editor is not TextBox and not NumericUpDown)
            editor.IsEnabled = !property.IsReadOnly;
        editor.MinWidth = Math.Max(editor.MinWidth, 200);
        Grid.SetColumn(editor, 2);
        return editor;
    }

    /// <summary>
    /// A button that opens the nested object in its own PropertyGridDialog; a null value is
    /// first filled with a new object when the type can make one.
    /// </summary>
    private Control BuildNestedEditor(PropertyViewModel property, Type type)
    {
        var button = new Button { Content = type.Name + " …", VerticalAlignment = VerticalAlignment.Center };
        button.Click += (_, _) =>
        {
            if (property.Value == null && !property.IsReadOnly && type.GetConstructor(Type.EmptyTypes) != null)
                property.Value = Activator.CreateInstance(type);
            if (property.Value is not { } nested)
                return;
            var dialog = new PropertyGridDialog { DataContext = nested };
            if (UseSukiHost)
                new SukiDialogManager().CreateDialog()
                    .WithTitle(property.DisplayName)
                    .WithContent(dialog)
                    .Dismiss().ByClickingBackground()
                    .WithActionButton("OK", _ => { }, true)
                    .TryShow();
            else if (TopLevel.GetTopLevel(button) is Window owner)
                new Window { Title = property.DisplayName, Content = dialog, Width = 520, Height = 480, WindowStartupLocation = WindowStartupLocation.CenterOwner }.Show(owner);
        };
        return button;
    }
}

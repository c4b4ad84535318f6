// Stand-in for SukiUI's property grid model, written from the callers here (PropertyGrid.axaml
// shows InstanceViewModel.Categories).
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SukiUI.Controls;

/// <summary>
/// The public properties of an object, grouped by [Category] (Misc when none), each labelled by
/// [DisplayName] (its name when none). Follows the object's PropertyChanged until disposed.
/// </summary>
public class InstanceViewModel : IDisposable
{
    private readonly INotifyPropertyChanged _item;
    private readonly List<PropertyViewModel> _properties;

    public InstanceViewModel(INotifyPropertyChanged item)
    {
        _item = item;
        _properties = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .Select(p => new PropertyViewModel(item, p))
            .ToList();
        // Properties with no [Category] come last.
        Categories = _properties.GroupBy(p => p.Category)
            .OrderBy(g => g.Key == CategoryAttribute.Default.Category)
            .Select(g => new CategoryViewModel(g.Key, g.ToList()))
            .ToList();
        _item.PropertyChanged += OnItemPropertyChanged;
    }

    public IReadOnlyList<CategoryViewModel> Categories { get; }

    private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        foreach (var property in _properties.Where(p => string.IsNullOrEmpty(e.PropertyName) || p.Name == e.PropertyName))
            property.Refresh();
    }

    public void Dispose() => _item.PropertyChanged -= OnItemPropertyChanged;
}

public class CategoryViewModel(string displayName, IReadOnlyList<PropertyViewModel> properties)
{
    public string DisplayName { get; } = displayName;
    public IReadOnlyList<PropertyViewModel> Properties { get; } = properties;
}

/// <summary>
/// One property of the object: reading Value reads it, setting Value converts the editor's value
/// to the property's type and writes it.
/// </summary>
public class PropertyViewModel : ObservableObject
{
    private readonly object _owner;
    private readonly PropertyInfo _property;

    public PropertyViewModel(object owner, PropertyInfo property)
    {
        _owner = owner;
        _property = property;
        DisplayName = property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? property.Name;
        Category = property.GetCustomAttribute<CategoryAttribute>()?.Category ?? CategoryAttribute.Default.Category;
        IsReadOnly = property.SetMethod?.IsPublic != true || property.GetCustomAttribute<ReadOnlyAttribute>()?.IsReadOnly == true;
    }

    public string Name => _property.Name;
    public string DisplayName { get; }
    public string Category { get; }
    public bool IsReadOnly { get; }
    public Type PropertyType => _property.PropertyType;

    public object Value
    {
        get => _property.GetValue(_owner);
        set
        {
            var type = Nullable.GetUnderlyingType(PropertyType) ?? PropertyType;
            // An emptied editor clears a nullable property; a plain value type keeps its value.
            if (IsReadOnly || (value == null && type.IsValueType && type == PropertyType))
                return;
            _property.SetValue(_owner, value == null || type.IsInstanceOfType(value)
                ? value
                : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
            OnPropertyChanged();
        }
    }

    internal void Refresh() => OnPropertyChanged(nameof(Value));
}

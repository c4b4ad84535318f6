using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace SukiUI.Controls;

public partial class PropertyGrid : UserControl
{
    public static readonly StyledProperty<INotifyPropertyChanged> ItemProperty =
        AvaloniaProperty.Register<PropertyGrid, INotifyPropertyChanged>(nameof(Item));

    public static readonly StyledProperty<InstanceViewModel> InstanceProperty =
        AvaloniaProperty.Register<PropertyGrid, InstanceViewModel>(nameof(Instance));

    static PropertyGrid()
    {
        // Registered once for the type, so every grid gets this handler when Item changes,
        // including when a binding first sets it.
        ItemProperty.Changed.AddClassHandler<PropertyGrid>(
            (_, args) => OnItemChanged(args)
        );
    }

    public PropertyGrid()
    {
        this.InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public INotifyPropertyChanged Item
    {
        get => GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    public InstanceViewModel Instance
    {
        get => GetValue(InstanceProperty);
        set => SetValue(InstanceProperty, value);
    }

    private static void OnItemChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender is PropertyGrid grid)
        {
            grid.OnItemChanged(e.NewValue);
        }
    }

    private void OnItemChanged(object newValue)
    {
        this.SetItem(newValue as INotifyPropertyChanged);
    }

    protected virtual void SetItem(INotifyPropertyChanged item)
    {
        // A null Item leaves the current Instance in place, so the grid keeps showing the last
        // object.
        if (item is null)
        {
            return;
        }

        // The previous item's view model stops following it.
        this.Instance?.Dispose();
        this.Instance = new InstanceViewModel(item);
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // A grid loaded again gets a new view model of its Item.
        if (this.Instance is null)
        {
            this.SetItem(this.Item);
        }
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        // Instance stays null if no item was ever set. Otherwise it is disposed each time the grid
        // unloads, and made again from Item when the grid loads.
        this.Instance?.Dispose();
        this.Instance = null;
    }
}

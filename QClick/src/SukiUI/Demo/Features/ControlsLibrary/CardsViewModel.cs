using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class CardsViewModel : ViewModelBase
{
    [ObservableProperty] private bool _isOpaque;
    [ObservableProperty] private bool _isInteractive;
    [ObservableProperty] private ObservableCollection<int> _items = [];

    [RelayCommand]
    private void AddItem()
    {
        // Each new value is the count after adding, so items read 1..n as long as removals take
        // only the last item.
        Items.Add(Items.Count + 1);
    }

    [RelayCommand]
    private void RemoveItem()
    {
        // The guard makes removing from an empty list do nothing instead of throwing.
        if (Items.Count > 0) Items.RemoveAt(Items.Count - 1);
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Models;
using Avalonia.Collections;
using System.Collections.Generic;
using SukiUI.Demo.Models;
namespace SukiUI.Demo.Features.DataGridExample;

public partial class DataGridExampleViewModel : ViewModelBase
{
    [ObservableProperty] private List<Pokemon> _items;
    [ObservableProperty] private Pokemon? _selectedPokemon;

    public DataGridExampleViewModel()
    {
        Items = PokemonsProvider.Pokemons;
        // The first row is preselected so the detail view has content at startup; an empty list
        // leaves the selection null.
        SelectedPokemon = Items.Count != 0 ? Items[0] : default;
    }
}

using System.Collections.Generic;
using SukiUI.Demo.Models;

namespace SukiUI.Demo.Features.DataGridExample
{
    /// <summary>
    /// The rows the data grid example shows: none are shipped with the app.
    /// </summary>
    public static class PokemonsProvider
    {
        public static List<Pokemon> Pokemons { get; } = new();
    }
}

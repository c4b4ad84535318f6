using System.Collections.Generic;
using Melberen.Models;

namespace Melberen.Models
{
    /// <summary>
    /// A row of the data grid example; the example reads no member of it.
    /// </summary>
    public class Pokemon
    {
    }
}

namespace Melberen.Features.DataGridExample
{
    /// <summary>
    /// The rows the data grid example shows: none are shipped with the app.
    /// </summary>
    public static class PokemonsProvider
    {
        public static List<Pokemon> Pokemons { get; } = new();
    }
}

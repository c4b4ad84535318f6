namespace SukiUI.Demo.Models
{
    /// <summary>
    /// A row of the data grid example; the example reads no member of it.
    /// </summary>
    public class Pokemon
    {
    }
}

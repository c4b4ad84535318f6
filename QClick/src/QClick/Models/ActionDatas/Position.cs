/*
 * Plain pair of integer coordinates with lowercase x and y names.
 */
namespace QClick.Models.ActionDatas
{
    public class Position
    {
        public int x { get; set; }
        public int y { get; set; }
    }
}

/*
 * Plain data holder with two integer coordinates, PositionX and PositionY.
 */
namespace QClick.Models.ActionDatas
{
    public class ClickToPositionActionData
    {
        public int PositionX { get; set; }
        public int PositionY { get; set; }
    }

}

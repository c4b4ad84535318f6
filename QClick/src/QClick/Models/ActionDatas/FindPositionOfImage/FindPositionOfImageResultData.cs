/*
 * Wraps one Position in a lowercase position property, null until assigned.
 */
namespace QClick.Models.ActionDatas.FindPositionOfImage
{
    public class FindPositionOfImageResultData
    {
        public Position position { get; set; }
    }
}

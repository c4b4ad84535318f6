/*
 * Plain data holder with two string properties, Path and Folders, null until set.
 */
using System;

namespace QClick.Models.ActionDatas.FindPositionOfImage
{
    public class FindPositionOfImageActionData
    {
        public String Path { get; set; }
        public String Folders { get; set; }
    }
}

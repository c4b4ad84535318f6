/*
 * Pairs a history ID with the path of its script resource.
 */
namespace QClick.Models
{
    public class FetchHistoryDataDto
    {
        public string ID {  get; set; }
        public string script_resource_path {  get; set; }
    }
}

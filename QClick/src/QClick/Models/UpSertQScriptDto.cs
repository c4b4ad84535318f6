/*
 * Has the same two fields as UpSertHistoryDto: a success flag and a path string.
 */
namespace QClick.Models
{
    public class UpSertQScriptDto
    {
        public bool is_success { get; set; }
        public string path_to_update { get; set; }
    }
}

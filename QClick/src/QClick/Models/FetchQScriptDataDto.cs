/*
 * Describes a script by reference id, step count, two update timestamps and its resource path.
 */
namespace QClick.Models
{
    public class FetchQScriptDataDto
    {
        public string reference_id { get; set; }
        public int total_step { get; set; }
        public long update_at { get; set; }
        public long client_update_at { get; set; }
        public string script_resource_path { get; set; }
    }
}

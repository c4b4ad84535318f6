/*
 * Snake_case data holder for a script record: ids, title, description, step count, index, two
 * paths and two long timestamps. Strings start null and numbers start at zero.
 */
namespace QClick.Models.Command
{
    public class UpSertQScriptCommand
    {
        public string reference_id { get; set; }
        public string id { get; set; }
        public string user_id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public int total_step { get; set; }
        public int index { get; set; }
        public string script_path { get; set; }
        public string script_resource_path { get; set; }
        public long update_at { get; set; }
        public long client_update_at { get; set; }
    }
}

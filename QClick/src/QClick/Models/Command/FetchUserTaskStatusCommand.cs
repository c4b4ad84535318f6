/*
 * Holds one string field, history_reference_id, null until set.
 */
namespace QClick.Models.Command
{
    public class FetchUserTaskStatusCommand
    {
        public string history_reference_id { get; set; }
    }
}

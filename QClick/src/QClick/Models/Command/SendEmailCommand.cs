/*
 * Plain data holder for an email title, body and user id, all strings.
 */
using System.Text.Json.Serialization;

namespace QClick.Models.Command
{
    public class SendEmailCommand
    {
        public string title { get; set; }
        public string body { get; set; }
        public string user_id { get; set; }
    }
}

/*
 * Holds a success flag, a message text and a numeric token.
 */
using System;

namespace QClick.Models
{
    public class SendEmailToMySelfDto
    {
        public bool is_success { get; set; }
        public String message { get; set; }
        public long token { get; set; }
    }
}

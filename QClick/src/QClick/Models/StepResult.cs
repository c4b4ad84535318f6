/*
 * Plain holder for a long token, the code of the next step and a result string.
 */
namespace QClick.Models
{
    public class StepResult
    {
        public long token { get; set; }
        public string next_step_code { get; set; }
        public string result { get; set; }
    }
}

namespace QClick.Models
{
    /// <summary>
    /// The update feed's answer: the latest version and where its release downloads.
    /// </summary>
    public class VersionDto
    {
        public string version { get; set; }
        public string url { get; set; }
    }
}

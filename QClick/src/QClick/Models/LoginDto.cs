namespace QClick.Models
{
    /// <summary>
    /// The answer of api/auth/login: who signed in, the bearer token for later calls, and the
    /// plan (0 free, 10 premium, 1 cloud bot).
    /// </summary>
    public class LoginDto
    {
        public string user_id { get; set; }
        public string token { get; set; }
        public int user_type { get; set; }
    }
}

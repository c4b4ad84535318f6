// Part of the stand-in for QClick's cloud service: what it keeps in memory while it runs.
using System.Security.Cryptography;
using System.Text;

namespace QClickServer;

public class Account(string email, string password)
{
    public string Email { get; } = email;
    public string Password { get; } = password;

    /// <summary>
    /// Stable for an e-mail address across runs: derived from it.
    /// </summary>
    public string UserId { get; } = new Guid(SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()))[..16]).ToString();

    /// <summary>
    /// 0 the free plan, 10 premium, 1 a cloud bot.
    /// </summary>
    public int UserType { get; set; }
}

public class Store(IEnumerable<Account> accounts, string? latestVersion)
{
    private readonly object _lock = new();
    private readonly Dictionary<string, Account> _accounts =
        accounts.ToDictionary(account => account.Email, StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Account> _tokens = new();
    private readonly Dictionary<(string UserId, string ReferenceId), long> _scriptExecuteTimes = new();

    public string? LatestVersion { get; } = latestVersion;

    /// <summary>
    /// The account whose e-mail and password these are, or null.
    /// </summary>
    public Account? SignIn(string? email, string? password)
    {
        lock (_lock)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return null;
            return _accounts.TryGetValue(email, out var account) && account.Password == password ? account : null;
        }
    }

    /// <summary>
    /// A fresh bearer token for the account.
    /// </summary>
    public string IssueToken(Account account)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (_lock) _tokens[token] = account;
        return token;
    }

    public Account? FindAccount(string? email)
    {
        lock (_lock) return email != null && _accounts.TryGetValue(email, out var account) ? account : null;
    }

    public Account? FindByToken(string token)
    {
        lock (_lock) return _tokens.GetValueOrDefault(token);
    }

    /// <summary>
    /// When the account's script (by reference id) last ran, in UTC ticks.
    /// </summary>
    public void SetScriptExecuteTime(Account account, string referenceId, long ticks)
    {
        lock (_lock) _scriptExecuteTimes[(account.UserId, referenceId)] = ticks;
    }
}

namespace QClick.Services.LanguageServices;

public interface ILanguageService
{
    string GetString(string key);
}

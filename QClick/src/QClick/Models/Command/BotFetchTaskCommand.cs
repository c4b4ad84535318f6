/*
 * Declares a class with no properties, so it serializes as an empty object.
 */
namespace QClick.Models.Command
{
    public class BotFetchTaskCommand
    {
    }
}

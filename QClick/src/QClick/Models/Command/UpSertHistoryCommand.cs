/*
 * Declares no members of its own, so it holds exactly what HistoryDataDto holds, under its own
 * type name.
 */
using QClickServer.Models;
using System.Text.Json.Serialization;

namespace QClick.Models.Command
{
    public class UpSertHistoryCommand : HistoryDataDto
    {
    }
}

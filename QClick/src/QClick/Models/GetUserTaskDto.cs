/*
 * Pairs a task status with the history data of that task.
 */
using QClick.Enums;
using QClickServer.Models;

namespace QClick.Models
{
    public class GetUserTaskDto
    {

        public QEnum.QTaskStatus status { get; set; }
        public HistoryDataDto history { get; set; }

    }
}

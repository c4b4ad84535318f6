/*
 * Records one script run: the script it came from, its owner and the user who ran it, its status,
 * timing in UTC ticks, size, step counts and scheduling. Members marked JsonIgnore are display
 * values derived from the stored fields and are not serialized. These are the localized status
 * name from Avalonia resources, a color per status, local-time date text, byte size text and
 * duration in minutes. The QScript constructor starts a new run with a fresh ID, status None and
 * StartAt set to now. The parameterless constructor is the one Json.NET uses to read saved results
 * back.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Newtonsoft.Json;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Services.ImageProcessServices;
using QClick.Services.LanguageServices;
using QClickServer.Models;
using SukiUI;
using SukiUI.Helpers;
using System;

namespace QClick.Models
{
    public class QScriptExecuteResult
    {
        public string ID { get; set; }
        //Mã id script
        public string ScriptCode { get; set; }
        public bool IsRunOnCloud { get; set; }
        public bool AlreadySync { get; set; }
        /// <summary>
        /// Where the run took place, for the history card.
        /// </summary>
        [JsonIgnore]
        public string Source => new LanguageService().GetString(IsRunOnCloud ? "Common_SourceCloud" : "Common_SourceLocal");
        public long Token { get; set; }
        //Users sở hữu Script
        public string UserID { get; set; }
        //Mã id trên Cloud/Local
        public string ScriptReferenceID { get; set; }
        public string OriginScriptReferenceID { get; set; }
        public long OriginStartAt { get; set; }
        public string OriginStepIndex { get; set; }
        //Tên script khi đồng bộ
        public string ScriptTitle { get; set; }
        //User thực thi Script
        public string UserIDExecute { get; set; }
        public string Message { get; set; }
        public ScriptExecuteResultStatus Status { get; set; }
        [JsonIgnore]
        public string StatusName
        {
            get
            {
                // The key is built from the enum name, e.g. Status Success looks up
                // ResultStatus_Success; with no running Application or no matching resource, the
                // raw enum name is shown instead.
                var key = $"ResultStatus_{Status}";
                if (Application.Current != null && Application.Current.TryFindResource(key, out var res))
                    return res.ToString();
                return Status.ToString();
            }
        }
        [JsonIgnore]
        public string StatusColor
        {
            get
            {
                // Each status maps to a color name string; InQueue and Cancel share Orange, and
                // None as well as any unlisted value fall to Brown.
                switch (Status)
                {
                    case ScriptExecuteResultStatus.Fail:
                        return "Red";
                    case ScriptExecuteResultStatus.Success:
                        return "Green";
                    case ScriptExecuteResultStatus.InQueue:
                        return "Orange";
                    case ScriptExecuteResultStatus.Processing:
                        return "Blue";
                    case ScriptExecuteResultStatus.Cancel:
                        return "Orange";
                    case ScriptExecuteResultStatus.None:
                        return "Brown";
                    default:
                        return "Brown";

                }
            }
        }
        public long StartAt { get; set; }
        [JsonIgnore]
        public string StartAtText
        {
            get
            {
                if (StartAt > 0)
                {
                    // StartAt holds UTC ticks, so it is read as UTC and converted to the machine's
                    // local time before being formatted as year-month-day with 24-hour time.
                    DateTime dateStart = new DateTime(StartAt, DateTimeKind.Utc);
                    return dateStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    DateTime dateStart = new DateTime(StartAt, DateTimeKind.Utc);
                    return dateStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }
        public long FinalAt { get; set; }
        [JsonIgnore]
        public string FinalAtText
        {
            get
            {
                if (FinalAt > 0)
                {
                    // FinalAt is rendered the same way as StartAt: UTC ticks shown in local time.
                    DateTime dateFinal = new DateTime(FinalAt, DateTimeKind.Utc);
                    return dateFinal.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    DateTime dateFinal = new DateTime(FinalAt, DateTimeKind.Utc);
                    return dateFinal.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }
        //Đơn vị bytes
        public Int64 SizeInBytes { get; set; }
        [JsonIgnore]
        public string SizeInBytesText
        {
            get
            {
                return SizeInBytes.FormatBytes();
            }
        }

        //ticks
        public Int64 TotalTimeExecute { get; set; }
        [JsonIgnore]
        public string TotalTimeExecuteText
        {
            get
            {
                // TotalTimeExecute is in ticks of 100 ns. For example, 900,000,000 ticks is 1.5
                // minutes and shows as "1.5" followed by the localized Minutes text. The fallback
                // "minutes" is used when no resource is found. A resource whose value is null
                // leaves the unit blank.
                double totalMinutes = new TimeSpan(TotalTimeExecute).TotalMinutes;


                string minutesText = "minutes";
                if (Application.Current != null && Application.Current.TryFindResource("Minutes", out var value))
                    minutesText = value?.ToString();
                return $"{Math.Round(totalMinutes, 2)} {minutesText}";
            }
        }
        public int TotalStepExecute { get; set; }
        public int TotalStep { get; set; }
        public bool IsScheduler { get; set; }
        [JsonIgnore]
        public bool IsShowCancelTask
        {
            get
            {
                if (IsScheduler)
                {
                    // Cancel is offered only for a scheduled run that is still InQueue and whose
                    // SchedulerAt, in UTC ticks, lies more than ten minutes after the current UTC
                    // time; e.g. a run scheduled five minutes ahead returns false.
                    if (SchedulerAt > DateTime.UtcNow.AddMinutes(10).Ticks && Status == ScriptExecuteResultStatus.InQueue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public long SchedulerAt { get; set; }
        [JsonIgnore]
        public string SchedulerAtText
        {
            get
            {
                if (SchedulerAt > 0)
                {
                    // SchedulerAt is rendered the same way as StartAt: UTC ticks shown in local
                    // time.
                    DateTime dateScheduler = new DateTime(SchedulerAt, DateTimeKind.Utc);
                    return dateScheduler.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    DateTime dateScheduler = new DateTime(SchedulerAt, DateTimeKind.Utc);
                    return dateScheduler.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }

        /// <summary>
        /// The run's own folder (histories/ID in the app's folder): its log and, when history is
        /// saved, its screenshots. Reading it does not create the folder.
        /// </summary>
        [JsonIgnore]
        public string FolderPath => System.IO.Path.Combine(AppPaths.GetAppConfigDirectory("histories"), ID ?? string.Empty);

        /// <summary>
        /// Used by Json.NET when restoring a saved result; every member keeps its default until the
        /// serializer fills it.
        /// </summary>
        [JsonConstructor]
        public QScriptExecuteResult()
        {
        }
        /// <summary>
        /// script and its Steps must be non-null, since TotalStep reads Steps.Count. UserID takes
        /// the script's owner, while UserIDExecute takes the currently signed-in global user.
        /// ScriptCode takes the script's Id and ScriptReferenceID its ReferenceId.
        /// </summary>
        public QScriptExecuteResult(QScript script)
        {
            ID = QSukiHelper.GetGuidID();
            UserID = script.UserID;
            UserIDExecute = GlobalUserData.userID;
            Status = ScriptExecuteResultStatus.None;
            // Stored as UTC ticks, which is how StartAtText reads it back.
            StartAt = DateTime.UtcNow.Ticks;
            ScriptReferenceID = script.ReferenceId;
            TotalStep = script.Steps.Count;
            ScriptTitle = script.Title;
            ScriptCode = script.Id;
        }
    }
}

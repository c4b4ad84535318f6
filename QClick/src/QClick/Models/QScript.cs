using Avalonia.Controls.Shapes;
using Newtonsoft.Json;
using SukiUI.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QClick.Models
{
    public class QScript : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the views that show it to read every member again after an edit.
        /// </summary>
        public void Refresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

        public string Id { get; set; }
        public string UserID { get; set; }
        public string ReferenceId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public long max_execute_time { get; set; }
        public long UpdateAt { get; set; }
        public long SyncAt { get; set; }
        public long LastExecuteTime { get; set; }

        [JsonIgnore]
        public string LastExecuteTimeDisplay
        {
            get
            {
                // LastExecuteTime is UTC ticks. Zero or below means never run and shows as empty
                // text.
                if (LastExecuteTime > 0)
                {
                    DateTime dateLastExecute = new DateTime(LastExecuteTime, DateTimeKind.Utc);
                    return dateLastExecute.ToLocalTime().ToString("HH:mm dd/MM/yyyy");
                }
                return "";
            }
        }
        [JsonIgnore]
        public string SyncAtText
        {
            get
            {
                if (SyncAt > 0)
                {
                    DateTime dateSync = new DateTime(SyncAt, DateTimeKind.Utc);
                    return dateSync.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
                return "";
            }
        }
        /// <summary>
        /// Only premium users (UserType 10) sync to the cloud; for them a scenario changed after its
        /// last sync is not synced yet.
        /// </summary>
        [JsonIgnore]
        public bool IsSynced => QClick.Globals.GlobalUserData.UserType != 10 || SyncAt >= UpdateAt;
        public bool HasAlready { get; set; }
        public bool IsRepeatSteps { get; set; }
        /// <summary>
        /// True when oldJson is null or empty, or when the current serialized state differs from
        /// it. SyncAt is zeroed on a clone first, so a change of sync time alone never counts.
        /// oldJson must have been serialized the same way with SyncAt set to 0.
        /// </summary>
        public bool IsDeepChanged(string oldJson)
        {
            if (string.IsNullOrEmpty(oldJson))
                return true;

            /*   Sẽ tiến hành bỏ qua trường SyncAt trước khi convert,
                 nếu khác thì là thay đổi
             */
            var clone = this.DeepClone();
            clone.SyncAt = 0;
            var newJson = JsonConvert.SerializeObject(clone);
            return newJson != oldJson;
        }

        public List<Step> Steps { get; set; }

        [JsonIgnore]
        public string TotalStepText
        {
            get
            {
                // Throws when Steps is null.
                return $"({Steps.Count} step)";
            }
        }

        public List<Step> AdditionalSteps { get; set; }

        /// <summary>
        /// The script's saved file: script.json in the script's own resources folder.
        /// </summary>
        [JsonIgnore]
        public string SavePath => System.IO.Path.Combine(AppPaths.GetAppConfigDirectory("resources"), ReferenceId ?? "", QClick.Globals.GlobalUserData.scriptFileName);

    }
}

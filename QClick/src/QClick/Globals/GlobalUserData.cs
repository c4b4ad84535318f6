/*
 * Keeps the user's state in static fields shared across the app: scripts, the JSON each saved
 * script last had on disk, execution results, and session and theme settings. userID prefixes
 * every list file name, so it must be set before loading or saving. LoadUserData fills scripts and
 * old_scripts from disk. UpdateUserData compares each saved script with its old_scripts entry,
 * writes the changed ones and then the list. RemoveScript and ClearScripts change both collections
 * together to keep them in step.
 */
using SukiUI.Demo.Features.ControlsLibrary;
using SukiUI.Models;
using SukiUI.Helpers;
using Newtonsoft.Json;
using QClick.Common;
using QClick.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Avalonia.Threading;
using QClick.Services.LanguageServices;
using SukiUI.Toasts;

namespace QClick.Globals
{
    public static class GlobalUserData
    {
        public static ObservableCollection<QScript> scripts { get; set; } = new ObservableCollection<QScript>();
        /// <summary>
        /// Maps ReferenceId to the JSON a script had when it was last saved. UpdateUserData treats
        /// a script with no entry as changed.
        /// </summary>
        public static Dictionary<string, string> old_scripts { get; set; } = new Dictionary<string, string>();

        public static ObservableCollection<QScriptExecuteResult> scripts_result { get; set; } = new ObservableCollection<QScriptExecuteResult>();
        public static string scriptsFileName = "scripts.json";
        static string scriptsResultFileName = "results.json";
        public static string scriptResultFileName = "result.json";
        public static string scriptFileName = "script.json";
        public static string userID = "";
        public static string BearerToken = "";
        public static int UserType = -1;
        public static SukiColorTheme SukiColorThemeQ = null;
        public static String ThemeVariantQ = string.Empty;
        public static String lang = string.Empty;
        public static String AppVersion = string.Empty;
        public static BotProcessing CurrentTaskBotProcessing { get; set; } = new();
        public static bool SaveHistory = false;
        public static Func<Task> ApplyUpdateAsync = null;
        /// <summary>
        /// Rewrites stored credentials only when some exist. It keeps their username, password and
        /// lang and replaces the theme and SaveHistory values; the static lang field is not
        /// written.
        /// </summary>
        public static void SaveLocalData()
        {
            var userInfo = CredentialStorage.LoadCredentials();
            if (userInfo != null)
                CredentialStorage.SaveCredentials(userInfo.Username, userInfo.Password, userInfo.lang, SukiColorThemeQ, ThemeVariantQ,SaveHistory);
        }


        public static void AddScript(QScript script)
        {
            scripts.Add(script);
        }
        public static void InsertScriptAt(QScript script, int index)
        {
            scripts.Insert(index, script);
        }
        /// <summary>
        /// Neither removal deletes the script's folder or saves the list; UpdateUserData(true) is
        /// what rewrites the list without the script.
        /// </summary>
        public static void RemoveScript(QScript script)
        {
            old_scripts.Remove(script.ReferenceId);
            scripts.Remove(script);
        }
        public static void ClearScripts()
        {
            old_scripts.Clear();
            scripts.Clear();
        }
        /// <summary>
        /// Reorders in place, newest LastExecuteTime first, using Move, so the collection instance
        /// stays the same. Positions before newIndex are already final, and OrderByDescending is
        /// stable, so ties keep their current order.
        /// </summary>
        public static void SortScriptsByLastExecuteTime()
        {
            var sortedList = scripts.OrderByDescending(x => x.LastExecuteTime).ToList();

            for (int newIndex = 0; newIndex < sortedList.Count; newIndex++)
            {
                var item = sortedList[newIndex];
                int currentIndex = scripts.IndexOf(item);

                if (currentIndex != newIndex)
                    scripts.Move(currentIndex, newIndex);
            }
        }
        public static string GenerateUniqueStepCode()
        {
            // Next excludes its upper bound, so codes run from step10000 to step99998.
            int randomNumber = new Random().Next(10000, 99999);
            return $"step{randomNumber}";
        }
        public static string GenerateUniqueScriptCode()
        {
            // Codes run from s1000 to s9998.
            int randomNumber = new Random().Next(1000, 9999);
            return $"s{randomNumber}";
        }
        public static async Task LoadUserData()
        {
            // A null read leaves the current scripts as they are; step links are rebuilt before
            // the list is replaced.
            var getFromFile = await ResourceFileHelper.ReadJsonFromFile<ObservableCollection<QScript>>(userID + "_" + scriptsFileName);
            if (getFromFile != null)
            {
                foreach (var item in getFromFile)
                {
                    await ProcessLoadForAScript(item);
                }

                // Loaded into the collection the pages show.
                ClearScripts();
                foreach (var item in getFromFile)
                {
                    scripts.Add(item);
                    if (item.HasAlready)
                        RememberSaved(item);
                }
            }
        }
        /// <summary>
        /// The script as it stands saved, for UpdateUserData to tell a change (its JSON with SyncAt 0).
        /// </summary>
        public static void RememberSaved(QScript item)
        {
            // The clone takes the SyncAt reset, so the live script keeps its value.
            var copy = QSukiHelper.DeepClone(item);
            copy.SyncAt = 0;
            old_scripts[item.ReferenceId] = JsonConvert.SerializeObject(copy);
        }
        /// <summary>
        /// For a saved script, points each coded step's StepInputData at the first step in the same
        /// script whose Code matches, or null when none does. The same instance is returned.
        /// </summary>
        public static async Task<QScript> ProcessLoadForAScript(QScript item)
        {
            if (item.Steps != null && item.HasAlready)
            {
                foreach (var step in item.Steps)
                {
                    if (!string.IsNullOrEmpty(step.StepCodeInputData))
                    {
                        step.StepInputData = item.Steps.Where(x => x.Code == step.StepCodeInputData).FirstOrDefault();
                    }
                }
            }
            return item;
        }
        /// <summary>
        /// listChanged: a scenario was removed, so the list is saved even when no scenario changed.
        /// </summary>
        public static async Task UpdateUserData(bool listChanged = false)
        {
            try
            {
                var anyUpdate = listChanged;
                foreach (var item in scripts)
                {
                    if (item.HasAlready)
                    {
                        if (!old_scripts.ContainsKey(item.ReferenceId) || item.IsDeepChanged(old_scripts[item.ReferenceId]))
                        {
                            anyUpdate = true;
                            item.UpdateAt = DateTime.UtcNow.Ticks;
                            // The clone is taken after UpdateAt is set, so the remembered JSON
                            // holds the new time; the file itself gets the live item with its
                            // SyncAt.
                            var scriptCopy = QSukiHelper.DeepClone(item);
                            scriptCopy.SyncAt = 0;

                            var folder = Path.Combine(AppPaths.GetAppConfigDirectory("resources"), item.ReferenceId);
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }
                            await ResourceFileHelper.SaveJsonToFile(item, folder, scriptFileName);
                            // Marked saved only once written, so a failed write is tried again.
                            old_scripts[item.ReferenceId] = Newtonsoft.Json.JsonConvert.SerializeObject(scriptCopy);
                        }
                    }
                    await ProcessLoadForAScript(item);
                }
                if (anyUpdate)
                    await ResourceFileHelper.SaveJsonToFile(scripts, userID + "_" + scriptsFileName);
            }
            catch (Exception ex)
            {
                // The user learns that the change is not saved (the disk is full, access is denied).
                Dispatcher.UIThread.Post(() => new SukiToastManager().CreateInfoToast()
                    .WithTitle(new LanguageService().GetString("Notification")).WithContent(ex.Message).Queue());
            }

        }
        /// <summary>
        /// Being async void, it cannot be awaited by callers.
        /// </summary>
        public static async void UpdateExecuteScriptResult()
        {
            await ResourceFileHelper.SaveJsonToFile(scripts_result, userID + "_" + scriptsResultFileName);
        }
        public static async Task LoadAllResult()
        {
            var getFromFile = await ResourceFileHelper.ReadJsonFromFile<ObservableCollection<QScriptExecuteResult>>(userID + "_" + scriptsResultFileName);
            if (getFromFile != null)
            {

                // The collection is replaced, not refilled, so code that still holds the old
                // scripts_result instance keeps seeing the old results.
                scripts_result = getFromFile;
                if (getFromFile.Count > 0)
                    ScriptExecuteResultViewModel.Instance.SelectedScriptsResult = getFromFile[0];
                await ScriptExecuteResultViewModel.Instance.Refresh();
            }
        }

    }
}

using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Newtonsoft.Json;
using QClick.Common;
using SukiUI.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using static QClick.Enums.QEnum;

namespace QClick.Models
{
    public class Step : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the step list and the editor to read every member again after an edit.
        /// </summary>
        public void Refresh() => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));

        [JsonIgnore]
        private Bitmap _cachedBitmap;

        [JsonIgnore]
        private string _lastConfigData;

        [JsonIgnore]
        private Bitmap _cachedConfigImg;

        [JsonIgnore]
        private string _lastConfigDataIMG;

        public int StepIndex { get; set; }
        public Enums.StepInputDataType InputDataType { get; set; }

        public string Code { get; set; }
        public int DelayBeforeExecute { get; set; } // Đơn vị Miliseconds
        public String Description { get; set; }

        [JsonIgnore]
        public string DescriptionSub => !string.IsNullOrWhiteSpace(Description) ? "(" + Description + ")" : string.Empty;
        public int DelayAfterExecute { get; set; } // Đơn vị Miliseconds
        public bool IsRepeatable { get; set; }
        public Enums.ExpectedResult ExpectedResult { get; set; }

        public Enums.StepActions StepAction { get; set; }

        [JsonIgnore]
        public string StepActionName
        {
            get
            {
                string key = $"Action_{StepAction}";
                if (Avalonia.Application.Current != null &&
                    Avalonia.Application.Current.TryFindResource(key, out var value))
                {
                    return value.ToString();
                }
                return StepAction.ToString();
            }
        }


        public string ExtendScriptID { get; set; }
        public string StepCodeInputData { get; set; }
        [JsonIgnore]
        public Step? StepInputData { get; set; }

        [JsonIgnore]
        public Bitmap? CacheStepCodeInputData
        {
            get
            {
                try
                {
                    // chỗ này trường hợp bắt buộc load lại ảnh vào bộ nhớ đệm
                    if (StepInputData == null || StepAction == Enums.StepActions.FindImage)
                    {
                        return null;
                    }
                    if (_cachedBitmap != null && _lastConfigData == StepInputData.ConfigData)
                    {
                        return _cachedBitmap;
                    }
                    if (StepInputData.StepAction == Enums.StepActions.FindImage || StepInputData.StepAction == Enums.StepActions.FindImageScope)
                    {
                        ImageData? result = JsonConvert.DeserializeObject<ImageData>(StepInputData.ConfigData);
                        var imagePath = Path.Combine(AppPaths.GetAppConfigDirectory("resources"), result.Folders, result.Path);
                        if (File.Exists(imagePath))
                        {
                            _cachedBitmap?.Dispose();
                            _cachedBitmap = new(imagePath);
                            _lastConfigData = StepInputData.ConfigData;
                            return _cachedBitmap;
                        }
                    }
                }
                catch (Exception)
                { }
                return null;

            }
        }
        public IEnumerable<string> StepCodeVerifyStep { get; set; }
        public string? ConfigData { get; set; }

        [JsonIgnore]

        public Bitmap? ConfigDataIMG
        {
            get
            {
                if (StepAction != Enums.StepActions.FindImage)
                    return null;
                if (string.IsNullOrWhiteSpace(ConfigData) || ConfigData == "null")
                {
                    return null;
                }
                if (_cachedConfigImg != null && _lastConfigDataIMG == ConfigData)
                {
                    return _cachedConfigImg;
                }
                try
                {
                    ImageData? result = JsonConvert.DeserializeObject<ImageData>(ConfigData);
                    if (result == null)
                        return null;
                    var imagePath = Path.Combine(AppPaths.GetAppConfigDirectory("resources"), result.Folders, result.Path);
                    if (File.Exists(imagePath))
                    {
                        _cachedConfigImg?.Dispose();
                        _cachedConfigImg = new(imagePath);
                        _lastConfigDataIMG = ConfigData;
                        return _cachedConfigImg;
                    }
                }
                catch (Exception)
                {

                }
                return null;

            }
        }
        [JsonIgnore]
        public Avalonia.Point ConfigDataPoint
        {
            get
            {
                try
                {
                    if (StepAction == Enums.StepActions.LeftClickToPosition || StepAction == Enums.StepActions.RightClickToPosition || StepAction == Enums.StepActions.MiddleClickToPosition)
                    {
                        return new(PaddingLeft, PaddingTop);
                    }
                }
                catch (Exception)
                {

                }
                return new();
            }
        }
        public int MaxRepeatTime { get; set; }
        public int ConfidentCompareImage { get; set; }
        public bool StepIsEnable { get; set; } = false;
        public string StepIsEnableText
        {
            get
            {
                if (StepIsEnable)
                    return "";
                if (Avalonia.Application.Current != null &&
                    Avalonia.Application.Current.TryFindResource("Common_NotyetActive", out var value))
                {
                    return value.ToString();
                }
                return "";
            }
        }
        public string DataForVerifyExpectedResult { get; set; } // Support for ExpectedResult = YES_NO

        public string ResultData { get; set; }
        public string ResultDataAfterExecuteForExpectedResult { get; set; }

        public int PaddingLeft { get; set; }
        public int PaddingTop { get; set; }

        public int DragTop { get; set; }
        public int DragLeft { get; set; }
        public int DragBot { get; set; }
        public int DragRight { get; set; }
        public string ValueForCompare { get; set; }
        public string NextStepCodeTrue { get; set; }
        public string NextStepCodeFalse { get; set; }
        public int ClickLoopDelayMs { get; set; } = 300;

        // open browser
        public Enums.QEnum.BrowserType BrowserType { get; set; }
        public string BrowserFilePath { get; set; }
        public string UrlGoto { get; set; }

        // send email
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }

        // Scroll
        public int StepScrollValue { get; set; }

        // API Request
        public Enums.RequestAPIType RequestAPIType { get; set; }
        public string RequestAPIEndPoint { get; set; }
        public string RequestAPIBearerToken { get; set; }
        public string RequestAPIJsonBody { get; set; }
    }
}

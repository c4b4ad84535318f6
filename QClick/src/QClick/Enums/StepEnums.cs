namespace QClick.Enums
{
    /// <summary>
    /// One member per Action_* string of the language dictionaries; the step list shows the
    /// string named Action_ plus the member name.
    /// </summary>
    public enum StepActions
    {
        /// <summary>
        /// A rename needs the matching Action_ key renamed in every language dictionary.
        /// </summary>
        None,
        FindImage,
        FindImageScope,
        LeftClickToPosition,
        DoubleClick,
        RightClickToPosition,
        MiddleClickToPosition,
        HoverToPosition,
        MouseScrollUp,
        MouseScrollDown,
        DragFromXtoY,
        FillText,
        OpenPath,
        FindPositionOfTheText,
        VerifyStepByFindImage,
        HoldKeyCode,
        ReleaseKeyCode,
        GoToStepCode,
        GoToFirstStep,
        StopInTime,
        PressAKey,
        RecognizeTextFromImage,
        OpenBrowser,
        ExecScript,
        MissingScript,
        EmailToSelf,
        RequestAPI,
    }

    public enum StepInputDataType
    {
        SelfAssign,
        FromPreviousStep,
    }

    public enum ExpectedResult
    {
        None,
        PositionFound,
        PositionNotFound,
        GreaterThan,
        Equals,
        LessThan,
        Contains,
    }

    public enum RequestAPIType
    {
        GET,
        POST,
    }

    public enum ScriptExecuteResultStatus
    {
        None,
        Fail,
        Success,
        InQueue,
        Processing,
        Cancel,
    }
}

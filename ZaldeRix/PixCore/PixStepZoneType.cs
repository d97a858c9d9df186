/*
 * Declares tag choice kinds, stack and page flags, and installation break codes.
 */
namespace ZaldeRix.PixCore
{
    public enum ChoiceType
    {
        List,
        Range
    }

    /// <summary>
    /// Unknown is 0, so HasFlag(Unknown) is always true; NoPage and Page are separate bits that
    /// combine to 3.
    /// </summary>
    [System.Flags]
    public enum StackPage
    {
        Unknown = 0,
        NoPage = 1,
        Page = 2
    }
    #region Error codes used for Scanner/Driver Installation
    /// <summary>
    /// Negative codes are critical errors, and the Requested names alias 100 and 102.
    /// </summary>
    public enum ScannerInstallBreakReason
    {
        None = 0,
        // critical installation errors
        OpenSourceFileError = -9000,
        OpenDesctinationFileError = -9001,
        WriteError = -9002,
        DllLoadError = -9003,
        DllRegisterError = -9004,
        // installation cannot be continued until windows reboot
        RebootRequired = 50,
        YesNoQuestion = 100,
        Message = 101,
        StringRequest = 102,
        FinalMessage = 108,
        BoolAnswerRequested = YesNoQuestion,
        StringAnswerRequested = StringRequest
    }
    #endregion
}

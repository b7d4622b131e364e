namespace RALBETO.Client.Models.Enum
{
    /// <summary>Server the client talks to; Live, Main and Production name the live one.</summary>
    public enum EClientServer
    {
        Live = 0,
        Main = Live,
        Production = Live,
        Mirror = 1,
        INT = 2
    }

    /// <summary>Result of a system-check item; SystemCheck's names alias SysChkItem's.</summary>
    public enum ESysCheckItemState
    {
        Unknown = 0,
        Undetermined = Unknown,
        Good = 1,
        Success = Good,
        Failure = 2,
        Failed = Failure,
        Caution = 3
    }

    /// <summary>What is sent to the server; finishing or sending a graded project completes, every other save saves.</summary>
    public enum ESyncAction
    {
        Save = 1,
        Autosave = Save,
        SaveLocal = Save,
        Complete = 2,
        Finish = Complete,
        SaveRemote = Complete
    }

    /// <summary>Status of a user test (server `status`, a number).</summary>
    public enum ETestStatus : short
    {
        NotStarted = 0,
        InProcess = 1,
        Completed = 2
    }

    public enum ENavigationTo
    {
        None = 0,
        LOGIN,
        CODE_SELECTION,
        TESTSELECTION,
        PRODUCTSELECTION,
        RUN_TEST,
        QuitToSurpMethod,
        QuitToSurpPathMethod
    }

    public enum ENavigationMode
    {
        Any = 0,
        Exam,
        Lock,
        ModeA2,
        NaviMode,
        NaviToSeeLater,
        Online,
        Previous,
        Sequential,
        ToSeeLater
    }

    public enum ENavigationCount
    {
        AllQuestions = 0,
        Current,
        NotToSee,
        QuestionIdEditor,
        QuestionIdSubmission,
        ToSee,
        ToSeeLater
    }

    public enum ENavigationAction
    {
        Forward = 0,
        Backward,
        Skip
    }

    public enum EQuestionAction
    {
        StartUs = 0,
        Solved,
        Skipped,
        Marked,
        MakeCurrent,
        Evaluated,
        Revived,
        NavigateTo
    }

    /// <summary>State of a question in the test guide.</summary>
    public enum EQuestionStatus
    {
        NotSeen = 0,
        Seen,
        Answered,
        Skipped,
        Marked
    }

    /// <summary>Kind of a sample-document resource (guide `TypeId`).</summary>
    public enum EResourceType : short
    {
        Unknown = 0,
        Document = 1,
        Template = 2
    }

    public enum EUrl
    {
        SignUp = 0,
        ForgotPassword
    }

    public enum EWords
    {
        Template = 0,
        Blue,
        Orange,
        Red
    }

    /// <summary>Colours of the FONT tags that mark keywords in question instructions.</summary>
    public enum EKeywordColor
    {
        Red = 0,
        Green,
        Orange,
        Purple,
        Blue,
        Yellow,
        Black
    }

    /// <summary>Why a test cannot run: no error, the Office PIA is missing, or its folder is.</summary>
    public enum EioErrorType
    {
        NONE = 0,
        PIA,
        FOLDER
    }
}

namespace RALBETO.Client.Models.Enum
{
    /// <summary>
    /// Test mode; the server `mode` code 1 is the untimed mode and 2 the timed one, any other code
    /// is mixed.
    /// </summary>
    public enum ETestMode
    {
        None = 0,

        Training = 1,
        Study = Training,
        NotTypeSet = Training,

        Testing = 2,
        Timed = Testing,
        TakePracticeTest = Testing,

        Mixed = 3,
        Practice = Mixed,
        WebLogGraded = Mixed,

        Both = 4,
        ModeReview = 5
    }
}

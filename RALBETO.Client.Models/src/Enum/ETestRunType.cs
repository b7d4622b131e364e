namespace RALBETO.Client.Models.Enum
{
    /// <summary>
    /// Kind of test. The server sends it as a name or a number (typeTest / type: 1 live,
    /// 2 simulation, 3 mixed, 4 project, 6 project V2). The names the screens use for one kind
    /// share a value.
    /// </summary>
    public enum ETestRunType
    {
        Error = -1,
        None = 0,

        Live = 1,
        Question = Live,

        Simulation = 2,
        SpreadSheet = Simulation,

        Project = 4,
        ProjectBox = Project,

        Project2 = 6,
        ProjectFile = Project2,
        ProjectV2 = Project2,
        V2 = Project2,
        VToolProjectV2 = Project2,

        Classic = 7,
        EditingTest = 8,
        GFactoring = 9,
        Grader = 10,
        Email = 11,
        Kahoot = 12,
        PowerPointAnimations = 13,
        ProdOnly = 14,
        ProjectSim = 15,
        TeacherToolBox = 16,
        Test = 17,
        Training = 18
    }
}

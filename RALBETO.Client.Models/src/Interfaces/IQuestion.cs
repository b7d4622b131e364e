using System.Collections.Generic;
using System.Xml.Linq;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.Models.Interfaces
{
    /// <summary>
    /// One question of a test: its validation script and Office application, sample documents,
    /// instructions (points) and keywords, and its state taken from the test guide.
    /// </summary>
    public interface IQuestion
    {
        int Id { get; }
        string Name { get; }
        string Script { get; set; }
        string App { get; }
        EOfficeApp OfficeApp { get; }
        int Version { get; }
        string SampleDocsFolder { get; }
        List<string> SampleDocs { get; }
        List<string> Templates { get; }
        XElement XSampleDocs { get; }
        XElement XPoints { get; }

        List<string> RedWords { get; }
        List<string> GreenWords { get; }
        List<string> PurpleWords { get; }
        List<string> OrangeWords { get; }
        List<string> BlueWords { get; }
        List<string> YellowWords { get; }
        List<string> BlackWords { get; }

        List<IInstruction> Instructions { get; }
        int NavId { get; }
        EQuestionStatus Status { get; }
        long Score { get; }
        int PossiblePoints { get; }
        int EarnedPoints { get; }
        List<bool> PointsList { get; set; }
        bool Correct { get; set; }

        /// <summary>Takes order, state and points from the question's element of the test guide.</summary>
        void Update(XElement xQuestion);
    }

    /// <summary>One gradable point of a question.</summary>
    public interface IInstruction
    {
        int Id { get; }
        string ExtractText { get; }
        bool IsCorrect { get; }
    }
}

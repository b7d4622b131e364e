/*
 * Models one question: its script, Office application, sample documents, instructions and
 * keywords, plus its state from the test guide. The full constructor sends the app name and the
 * sample-docs element through SetOfficeApp and SetSampleDocs. Assigning XPoints calls
 * SetInstructions, which rebuilds Instructions and PossiblePoints. Update then reads a guide
 * element for order, status, correctness and earned points, and marks each instruction's IsCorrect
 * by matching point ids, so the instructions must be set before it runs. AddKeyWords grows the
 * keyword list of one colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;

namespace RALBETO.Client.Models.Entities
{
    public class Question : IQuestion
    {
        public Question()
        {
        }

        public Question(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Instructions are not read here; they come only through XPoints or SetInstructions.
        /// </summary>
        public Question(int id, string app, int ver, string name, string sampleDocsFolder, XElement sampleDocs, string script)
            : this(id, name)
        {
            SetOfficeApp(app);
            Version = ver;
            SampleDocsFolder = sampleDocsFolder;
            SetSampleDocs(sampleDocs);
            Script = script;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
        public string App { get; private set; }
        public EOfficeApp OfficeApp { get; private set; }
        public int Version { get; set; }
        public string SampleDocsFolder { get; set; }
        public List<string> SampleDocs { get; private set; }
        public List<string> Templates { get; set; }
        public XElement XSampleDocs { get; private set; }

        /// <summary>The instructions as &lt;ins&gt;&lt;i Id InstructionText/&gt;&lt;/ins&gt;; setting it rebuilds Instructions.</summary>
        public XElement XPoints
        {
            get { return _xPoints; }
            set { SetInstructions(value); }
        }

        public List<string> RedWords { get; set; }
        public List<string> GreenWords { get; set; }
        public List<string> PurpleWords { get; set; }
        public List<string> OrangeWords { get; set; }
        public List<string> BlueWords { get; set; }
        public List<string> BlackWords { get; set; }
        public List<string> YellowWords { get; set; }

        public List<IInstruction> Instructions { get; private set; } = new List<IInstruction>();
        public int NavId { get; private set; }
        public EQuestionStatus Status { get; private set; }
        public long Score { get; private set; }
        public int PossiblePoints { get; private set; }
        public int EarnedPoints { get; private set; }
        public List<bool> PointsList { get; set; } = new List<bool>();
        public bool Correct { get; set; }

        private XElement _xPoints;

        /// <summary>"Word", "excel", "PowerPoint 2007" … give the application; anything else None.</summary>
        public void SetOfficeApp(string app)
        {
            App = app;
            EOfficeApp value;
            // Spaces are removed and case is ignored, so "PowerPoint 2007" becomes PowerPoint2007,
            // the same value as PowerPoint. TryParse also accepts numbers: "3" yields Excel, while
            // "99" parses but fails IsDefined and gives None, as does a null app.
            OfficeApp = app != null && System.Enum.TryParse(app.Replace(" ", string.Empty), true, out value)
                        && System.Enum.IsDefined(typeof(EOfficeApp), value)
                            ? value
                            : EOfficeApp.None;
        }

        /// <summary>The file names are the children's Resource attributes (or their text).</summary>
        public void SetSampleDocs(XElement sampleDocs)
        {
            XSampleDocs = sampleDocs;
            // A Resource attribute that exists but is empty yields an empty string instead of
            // falling back to the text, and the blank filter then drops it; a null element gives
            // an empty list.
            SampleDocs = sampleDocs == null
                             ? new List<string>()
                             : sampleDocs.Elements()
                                         .Select(e => (string)e.Attribute("Resource") ?? e.Value)
                                         .Where(s => !string.IsNullOrWhiteSpace(s))
                                         .ToList();
        }

        public void SetInstructions(XElement instructions)
        {
            _xPoints = instructions;
            // Children without an Id attribute are skipped, an Id that is not an integer makes the
            // cast throw FormatException, and a missing InstructionText gives a null ExtractText.
            Instructions = instructions == null
                               ? new List<IInstruction>()
                               : instructions.Elements()
                                             .Where(e => e.Attribute("Id") != null)
                                             .Select(e => (IInstruction)new Instruction((int)e.Attribute("Id"), (string)e.Attribute("InstructionText")))
                                             .ToList();
            // Update may later overwrite this count with the number of points in the guide.
            PossiblePoints = Instructions.Count;
        }

        /// <summary>
        /// Appends to the list of the given colour and keeps duplicates; null words change nothing,
        /// and a colour with no case below leaves every list as it was.
        /// </summary>
        public void AddKeyWords(List<string> words, EKeywordColor color)
        {
            if (words == null) return;
            switch (color)
            {
                case EKeywordColor.Red: RedWords = Join(RedWords, words); break;
                case EKeywordColor.Green: GreenWords = Join(GreenWords, words); break;
                case EKeywordColor.Orange: OrangeWords = Join(OrangeWords, words); break;
                case EKeywordColor.Purple: PurpleWords = Join(PurpleWords, words); break;
                case EKeywordColor.Blue: BlueWords = Join(BlueWords, words); break;
                case EKeywordColor.Yellow: YellowWords = Join(YellowWords, words); break;
                case EKeywordColor.Black: BlackWords = Join(BlackWords, words); break;
            }
        }

        /// <summary>
        /// Reads a guide element &lt;question id displayOrder looked answered skipped marked correct
        /// obtained&gt;&lt;point id isCorrect/&gt;…&lt;/question&gt;.
        /// </summary>
        public void Update(XElement xQuestion)
        {
            if (xQuestion == null) return;

            // Missing or non-integer attributes read as 0 through Int, so absent flags count as
            // not set.
            NavId = Int(xQuestion, "displayOrder");
            Correct = Int(xQuestion, "correct") == 1;
            EarnedPoints = Int(xQuestion, "obtained");
            Score = EarnedPoints;

            // The first set flag wins in this order, so answered="0" marked="1" looked="1" gives
            // Marked, and no flag at all gives NotSeen.
            Status = Int(xQuestion, "answered") == 1 ? EQuestionStatus.Answered
                     : Int(xQuestion, "marked") == 1 ? EQuestionStatus.Marked
                     : Int(xQuestion, "skipped") == 1 ? EQuestionStatus.Skipped
                     : Int(xQuestion, "looked") == 1 ? EQuestionStatus.Seen
                     : EQuestionStatus.NotSeen;

            // Every child element counts as a point, whatever its name; with no children,
            // PossiblePoints keeps the instruction count.
            var points = xQuestion.Elements().ToList();
            if (points.Count > 0) PossiblePoints = points.Count;
            // SetInstructions fills the list only with Instruction objects, which this explicit
            // cast relies on to reach the writable IsCorrect.
            foreach (Instruction instruction in Instructions)
            {
                // The first point with a matching id wins. A point lacking an id reads as 0, and
                // an instruction with no matching point keeps its earlier IsCorrect.
                var point = points.FirstOrDefault(p => Int(p, "id") == instruction.Id);
                if (point != null) instruction.IsCorrect = Int(point, "isCorrect") == 1;
            }
        }

        private static List<string> Join(List<string> current, List<string> words)
        {
            // A new list is built each time, so a list read from the property earlier is not
            // changed; a null current becomes a copy of words.
            return current == null ? new List<string>(words) : current.Concat(words).ToList();
        }

        private static int Int(XElement element, string name)
        {
            int value;
            var attribute = element.Attribute(name);
            return attribute != null && int.TryParse(attribute.Value, out value) ? value : 0;
        }
    }

    public class Instruction : IInstruction
    {
        public Instruction(int id, string extractText)
        {
            Id = id;
            ExtractText = extractText;
        }

        public int Id { get; private set; }
        public string ExtractText { get; private set; }
        public bool IsCorrect { get; set; }
    }
}

/*
 * A settable, logic-free container: a nullable long Id, a nullable int Ver and six strings. Any
 * property may be null, and the constructor copies values across unchanged.
 */
namespace RALBETO.Client.Data.Entities.ComplexTypeAdapters
{
    public class QuestionsByTrialTestResult
    {
        public QuestionsByTrialTestResult() { }
        /// <summary>
        /// Arguments are taken as id, app, ver, name, script, sampledocs, instructions,
        /// sampledocsfolder. The six string parameters share one type, so the compiler cannot catch
        /// a misordered call. Using the parameterless constructor leaves everything null until set.
        /// </summary>
        public QuestionsByTrialTestResult(long? id, string app, int? ver, string name, string script, string sampledocs, string instructions, string sampledocsfolder) {
            this.Id = id;
            this.App = app;
            this.Ver = ver;
            this.Name = name;
            this.Script = script;
            this.SampleDocs = sampledocs;
            this.Instructions = instructions;
            this.SampleDocsFolder = sampledocsfolder;
        }
        public string App {get;set;}
        public long? Id {get;set;}
        public string Instructions {get;set;}
        public string Name {get;set;}
        public string SampleDocs {get;set;}
        public string SampleDocsFolder {get;set;}
        public string Script {get;set;}
        public int? Ver { get; set; }
    }
}

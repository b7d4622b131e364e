/*
 * A plain mutable record of eight values: a nullable long Id, a nullable int Ver and six strings.
 * It has no logic or validation; the constructor only copies its arguments into the properties.
 */
namespace RALBETO.Client.Data.Entities.ComplexTypeAdapters
{
    public class QuestionsByNewTestResult
    {
        public QuestionsByNewTestResult() { }
        /// <summary>
        /// Arguments run id, app, ver, name, script, sampledocs, instructions, sampledocsfolder,
        /// which is not the alphabetical order of the properties below, so positional callers must
        /// follow this order. The parameterless constructor leaves every property null.
        /// </summary>
        public QuestionsByNewTestResult(long? id, string app, int? ver, string name, string script, string sampledocs, string instructions, string sampledocsfolder) {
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

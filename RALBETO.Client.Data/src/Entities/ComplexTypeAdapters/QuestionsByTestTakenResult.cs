/*
 * A plain mutable record with a nullable long Id, a nullable int Ver and six string properties.
 * Nothing is parsed or checked, so Script and the sample document fields stay exactly as the
 * caller supplies them.
 */
namespace RALBETO.Client.Data.Entities.ComplexTypeAdapters
{
    public class QuestionsByTestTakenResult
    {
        public QuestionsByTestTakenResult() { }
        /// <summary>
        /// Positional order is id, app, ver, name, script, sampledocs, instructions,
        /// sampledocsfolder, not the alphabetical property order. Swapping two string arguments
        /// compiles without error and silently mixes up fields; the empty constructor leaves all
        /// eight properties null.
        /// </summary>
        public QuestionsByTestTakenResult(long? id, string app, int? ver, string name, string script, string sampledocs, string instructions, string sampledocsfolder) {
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

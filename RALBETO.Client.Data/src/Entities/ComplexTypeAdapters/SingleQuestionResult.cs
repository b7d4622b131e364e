/*
 * A data-only record holding a nullable long Id, a nullable int Ver and six string fields, all
 * with public getters and setters and no validation.
 */
namespace RALBETO.Client.Data.Entities.ComplexTypeAdapters
{
    public class SingleQuestionResult
    {
        public SingleQuestionResult() { }
        /// <summary>
        /// The parameter order is id, app, ver, name, script, sampledocs, instructions,
        /// sampledocsfolder, unlike the alphabetical declarations below. Because all six strings
        /// share one type, misordered positional arguments still compile; without arguments every
        /// property starts null.
        /// </summary>
        public SingleQuestionResult(long? id, string app, int? ver, string name, string script, string sampledocs, string instructions, string sampledocsfolder) {
            this.Id = id;
            this.App = app;
            this.Ver = ver;
            this.Name = name;
            this.Script = script;
            this.SampleDocs = sampledocs;
            this.Instructions = instructions;
            this.SampleDocsFolder = sampledocsfolder;
        }
        public string App { get; set; }
        public long? Id { get; set; }
        public string Instructions { get; set; }
        public string Name { get; set; }
        public string SampleDocs { get; set; }
        public string SampleDocsFolder { get; set; }
        public string Script { get; set; }
        public int? Ver { get; set; }
    }
}

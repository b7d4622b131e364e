namespace RALBETO.Client.Data.Entities.Request
{
    /// <summary>Body of the validation tool's live and mirror script updates.</summary>
    public class ScriptUpdateRequest
    {
        public int QuestionId { get; set; }
        public string Script { get; set; }
        public string UserName { get; set; }
        public string Comment { get; set; }
    }
}

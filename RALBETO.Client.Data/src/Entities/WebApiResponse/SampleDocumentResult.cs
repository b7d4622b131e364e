namespace RALBETO.Client.Data.Entities.WebApiResponse
{
    /// <summary>A sample document, FilePath relative to DocumentServerBaseUrl + language + "/".</summary>
    public class SampleDocumentResult
    {
        public string FilePath { get; set; }
    }
}

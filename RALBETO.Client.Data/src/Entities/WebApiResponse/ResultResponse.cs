/*
 * Web API reply that reports only whether the call succeeded.
 */
namespace RALBETO.Client.Data.Entities.WebApiResponse
{
    public class ResultResponse
    {
        public bool Success { get; set; }
    }
}

/*
 * Two matching carriers for question lists, one for a taken test and one for a trial test; both
 * constructors default each member to null, so a bare new gives neither data nor an outcome.
 */
using System.Collections.Generic;
using RALBETO.Client.Models.Interfaces;

namespace RALBETO.Client.Data.Entities.Response
{
    public class GetQuestionsFromTestTakenResponse
    {
        public GetQuestionsFromTestTakenResponse(List<IQuestion> data = null, ResponseMessage messageResponse = null)
        {
            Data = data;
            Message = messageResponse;
        }

        public List<IQuestion> Data { get; set; }
        public ResponseMessage Message { get; set; }
    }

    public class GetQuestionsFromTrialTestResponse
    {
        public GetQuestionsFromTrialTestResponse(List<IQuestion> data = null, ResponseMessage messageResponse = null)
        {
            Data = data;
            Message = messageResponse;
        }

        public List<IQuestion> Data { get; set; }
        public ResponseMessage Message { get; set; }
    }
}

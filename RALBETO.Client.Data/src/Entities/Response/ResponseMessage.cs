using System;

namespace RALBETO.Client.Data.Entities.Response
{
    /// <summary>
    /// Outcome of a service call: Success 1 = done, 0 = refused, -1 = error
    /// (ServiceRequestStatusEnum.Error).
    /// </summary>
    public class ResponseMessage
    {
        public short Success { get; set; }
        public string MessageSuccess { get; set; }
        public Exception Exception { get; set; }
    }
}

/*
 * Web API reply whose only member is an XML payload.
 */
using System.Xml.Linq;

namespace RALBETO.Client.Data.Entities.WebApiResponse
{
    public class DataResultResponse
    {
        public XElement Data { get; set; }
    }
}

/*
 * Carries an XML payload with its call outcome; the parameterless constructor leaves both null, to
 * be set through the properties.
 */
using System.Xml.Linq;

namespace RALBETO.Client.Data.Entities.Response
{
    public class XmlDataResponse
    {
        public XmlDataResponse() { }

        public XmlDataResponse(XElement data, ResponseMessage message)
        {
            Data = data;
            Message = message;
        }

        public XElement Data { get; set; }
        public ResponseMessage Message { get; set; }
    }
}

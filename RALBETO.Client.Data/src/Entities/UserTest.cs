using System.Xml.Linq;

namespace RALBETO.Client.Data.Entities
{
    /// <summary>
    /// A user test as the save and complete calls send it. Not the client's
    /// RALBETO.Client.ObviVan.BusinessLogic.Models.UserTest.
    /// </summary>
    public class UserTest
    {
        public long UserTestId { get; set; }
        public int Hrs { get; set; }
        public int Min { get; set; }
        public int Sec { get; set; }
        public long CurrentQuestionId { get; set; }
        public int StatusScore { get; set; }
        public long Score { get; set; }
        public int InProcess { get; set; }
        public XElement Guide { get; set; }
    }
}

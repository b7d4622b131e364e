/*
 * Contract for an object that carries a command's arguments: target server, credentials and code,
 * test id, category, product, mode, question ids and language, navigation target and proxy, along
 * with a ClearArgs method.
 */
using RALBETO.Client.Models.Enum;
using System.Collections.Generic;

namespace RALBETO.Client.Common.Interface
{
    public interface ICommandObject
    {
        EClientServer Server { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string Code { get; set; }

        long TestID { get; set; }
        int Category { get; set; }
        int Product { get; set; }
        int Mode { get; set; }
        List<int> QuestionIds { get; set; }
        string TestLanguage { get; set; }

        ENavigationTo ENavTo { get; set; }
        ProxyHandler ProxyServer { get; set; }

        void ClearArgs();
    }
}

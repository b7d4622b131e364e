/*
 * Holds the arguments for one navigation or test run: server, credentials, code, test and
 * selection values, stop switches and navigation flags. Each constructor sets ENavTo from how much
 * is known. A server alone leads to code selection or login. Credentials lead to test selection, a
 * code to product selection, and a test id to running the test. ClearArgs resets the test
 * selection values. StopSwitches turns on all four stop flags, and SetProxyServer attaches the
 * proxy handler.
 */
using System.Collections.Generic;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
    public class CommandObject
    {
        public CommandObject(EClientServer server)
        {
            Server = server;
            // Only the INT server starts at LOGIN; every other server value starts at
            // CODE_SELECTION, so a non-INT server created without credentials skips the login
            // step.
            ENavTo = (server != EClientServer.INT)
                ? ENavigationTo.CODE_SELECTION
                : ENavigationTo.LOGIN;
        }

        public CommandObject(EClientServer server, string user, string pass)
        {
            this.Server = server;
            this.Username = user;
            this.Password = pass;
            // Username and Password are stored as given, with no check for null or empty values.
            this.ENavTo = ENavigationTo.TESTSELECTION;
        }

        public CommandObject(EClientServer server, string user, string pass, string code)
        {
            this.Server = server;
            this.Username = user;
            this.Password = pass;
            this.Code = code;
            this.ENavTo = ENavigationTo.PRODUCTSELECTION;
        }

        public CommandObject(EClientServer server, string user, string pass, string code, int testId)
        {
            this.Server = server;
            this.Username = user;
            this.Password = pass;
            this.Code = code;
            this.TestID = testId;
            this.ENavTo = ENavigationTo.RUN_TEST;
        }

        public bool AllowGoBackward { get; set; }
        public bool AllowGoForward { get; set; }
        public bool CanGoBackward { get; set; }
        public bool CanGoForward { get; set; }
        public int Category { get; set; }
        public string Code { get; set; }
        public ENavigationTo ENavTo { get; set; }
        public int Mode { get; set; }
        public string Password { get; set; }

        public int Product { get; set; }

        /// <summary>
        /// Stays null until assigned, and ClearArgs sets it back to null, so code reading it must
        /// handle null.
        /// </summary>
        public List<int> QuestionIds { get; set; }

        public EClientServer Server { get; set; }
        public bool StopAtCodeEditor { get; set; }
        public bool StopAtConfirm { get; set; }
        public bool StopAtNote { get; set; }
        public bool StopAtSelection { get; set; }

        public int TestID { get; set; }
        public string TestLanguage { get; set; }
        public string Username { get; set; }

        public UserProxyDataHandler UserProxyDataHandler { get; set; }

        public int SavedTestId { get; set; }

        /// <summary>
        /// Only the test selection values are reset. Server, Username, Password, Code, SavedTestId,
        /// ENavTo, the navigation flags and the stop switches are left unchanged.
        /// </summary>
        public void ClearArgs()
        {
            TestLanguage = "";
            Mode = 0;
            Category = 0;
            Product = 0;
            TestID = 0;
            QuestionIds = null;
        }

        public void SetProxyServer(UserProxyDataHandler userProxyDataHandler)
        {
            this.UserProxyDataHandler = userProxyDataHandler;
        }

        /// <summary>
        /// Sets all four stop flags to true in one call, and nothing here turns them off again.
        /// </summary>
        public void StopSwitches()
        {
            StopAtCodeEditor = true;
            StopAtConfirm = true;
            StopAtNote = true;
            StopAtSelection = true;
        }
    }
}

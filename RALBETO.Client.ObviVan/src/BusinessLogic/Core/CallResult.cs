/*
 * Carries the outcome of a call as a number, a message and a success flag, filled by the
 * constructors or left at their defaults.
 */
namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
    public class CallResult
    {
        public CallResult()
        {
        }

        /// <summary>
        /// Number is set to zero here, the same value the parameterless constructor leaves.
        /// </summary>
        public CallResult(string msg, bool succ)
        {
            number = 0;
            message = msg;
            success = succ;
        }

        public CallResult(int num, string msg, bool succ)
        {
            number = num;
            message = msg;
            success = succ;
        }

        public int number { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
    }
}

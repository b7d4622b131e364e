/*
 * Carries a tester's first and last name, email address, password and update flag. A parameterless
 * constructor sits alongside one that sets all five properties.
 */
namespace ObviVan.Services.Data.Response
{
    public class TesterResponse
    {
        public TesterResponse() { }

        /// <summary>
        /// Arguments map in order to FirstName, LastName, EmailAddress, Password and CanUpdate.
        /// </summary>
        public TesterResponse(string first, string last, string email, string password, bool canupdate)
        {
            FirstName = first;
            LastName = last;
            EmailAddress = email;
            Password = password;
            CanUpdate = canupdate;
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public bool CanUpdate{ get; set; }
    }
}

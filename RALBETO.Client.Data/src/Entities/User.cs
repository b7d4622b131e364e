namespace RALBETO.Client.Data.Entities
{
    /// <summary>
    /// The signed-in student. The service sends Id, FirstName and LastName; Guid is the session id
    /// the repository builds ("{LoginId}-{Id}", empty when refused).
    /// </summary>
    public class User
    {
        public User() { }

        public User(long id, string firstName, string lastName, string guid)
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            Guid = guid;
        }

        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Guid { get; set; }
    }
}

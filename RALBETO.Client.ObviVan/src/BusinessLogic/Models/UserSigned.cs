/*
 * Represents a signed-in user whose username and password are kept only as the output of
 * Encryption.EncryptString, not in the form passed in. The update permission is set separately
 * through SetUpdatePermission, and the display text depends on the global ClientSettings.
 */
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public class UserSigned
  {
    /// <summary>
    /// Leaves every property at its default: null names and credentials, Id 0 and CanUpdate false.
    /// </summary>
    public UserSigned()
    {
    }

    public UserSigned(string firstname, string lastname, string username, string password)
    {
      Firstname = firstname;
      Lastname = lastname;
      Username = RALBETO.Client.Common.Encryption.EncryptString(username);
      Password = RALBETO.Client.Common.Encryption.EncryptString(password);
    }

    public UserSigned(long id, string sguid, string firstname, string lastname,  string username, string password)
    {
      Id = id;
      this.sguid = sguid; 
      Firstname = firstname;
      Lastname = lastname;
      Username = RALBETO.Client.Common.Encryption.EncryptString(username);
      Password = RALBETO.Client.Common.Encryption.EncryptString(password);
    }

    public string Firstname { get; private set; }
    public string Lastname { get; private set; }
    public string Username { get; private set; }
    public string Password { get; private set; }
    public string CompoundName
    {
      get { return string.Format("{0} {1}", Firstname, Lastname); }
    }
    public void SetUpdatePermission(bool pCanUpdate)
    {
      CanUpdate = pCanUpdate;
    }

    public bool CanUpdate { get; private set; }

    public long Id { get; private set; }
    public string sguid { get; private set; }

    public override string ToString()
    {

      // In the validation tool the id is left out, giving "First Last" rather than "(12). First
      // Last".
      if (ClientSettings.Instance.IsValidationTool)
        return string.Format("{0} {1}", Firstname, Lastname);
      else
        return string.Format("({0}). {1} {2}", Id, Firstname, Lastname);
    }
  }

}

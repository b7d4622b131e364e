/*
 * Extends Test with a per-user test id, a saved string, time fields, a status and a
 * current-question pointer that starts unset.
 */
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Managers;
using RALBETO.Client.ObviVan.DataAccess;
using RALBETO.Client.Models;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using RALBETO.Client.ObviVan.BusinessLogic.Exceptions;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public class TestInProcess : Test
  {
    public TestInProcess(long userTestId, long testId, string testName, string saved, string strProduct) 
      : base(testId, testName)
    {
      // The position starts empty, with id 0 and a null question, until a caller sets it.
      CurrentQuestionId = 0;
      CurrentQuestion = null;

      UserTestId = userTestId;
      Saved = saved;
      StrProducts = strProduct;
    }

    #region Public Properties

    public long Minutes { get; set; }
    /// <summary>
    /// Always returns an empty string and ignores the product string passed to the constructor.
    /// </summary>
    public string ReadProducts { get { return string.Empty; } }
    public long Seconds { get; set; }
    public long UserTestId { get; private set; }
    public IQuestion CurrentQuestion { get; set;}
    public long CurrentQuestionId { get; set; }
    public string Saved { get; set; }
    /// <summary>
    /// The constructor does not set this, so it keeps the enum's default value until assigned.
    /// </summary>
    public ETestStatus Status { get; set; }
    #endregion

    public override string ToString()
    {
      // For UserTestId 5, Id 12 and Name "Math" this yields "(5-12). Math".
      return string.Format("({0}-{1}). {2}", UserTestId, Id, Name);
    }

    /// <summary>
    /// These public fields are separate from the Minutes and Seconds properties and are never
    /// synchronised with them.
    /// </summary>
    public int _minutes = 0;
    public int _seconds = 0;
  }
}

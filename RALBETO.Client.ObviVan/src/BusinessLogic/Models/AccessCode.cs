/*
 * Pairs a numeric id with an access code string; ToString renders both for display.
 */
using System;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public class AccessCode
  {
    public override String ToString()
    {
      // For id 7 and code "X1" this gives "(7). X1"; a null Code leaves nothing after the dot and
      // space.
      return String.Format("({0}). {1}", Id, Code);
    }

    public long Id { get; set; }

    public string Code { get; set; }

    public AccessCode()
    {
      
    }

    public AccessCode(long id)
    {
      Id = id;
    }

    public AccessCode(long id, string code)
    {
      Id = id;
      Code = code;
    }
  }

  class DynamicValidationCodeErrorCheck
  {
    public DynamicValidationCodeErrorCheck()
    {
    }
  }
}

using System;
using System.Linq;
using System.Xml.Linq;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  /// <summary>
  /// Builds the question order of a new practice test.
  /// </summary>
  public static class XTest
  {
    private static readonly Random Rand = new Random();

    /// <summary>
    /// Returns a copy of the guide with its question elements in random order and displayOrder
    /// renumbered from 1. A trial starts at the first question of the new order; otherwise the
    /// current marks stay as the server set them.
    /// </summary>
    public static XElement CreateRandomXmlTest(XElement guide, bool isTrial)
    {
      if (guide == null) return null;

      XElement randomTest = new XElement(guide.Name, guide.Attributes());

      XElement[] questions;
      lock (Rand)
      {
        questions = guide.Elements("question").OrderBy(q => Rand.Next()).ToArray();
      }

      int order = 1;
      foreach (XElement question in questions)
      {
        XElement copy = new XElement(question);
        copy.SetAttributeValue("displayOrder", order);
        if (isTrial)
          copy.SetAttributeValue("current", order == 1 ? "1" : "0");
        randomTest.Add(copy);
        order++;
      }

      randomTest.Add(guide.Elements().Where(e => e.Name != "question").Select(e => new XElement(e)));

      return randomTest;
    }
  }
}

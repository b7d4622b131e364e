using System;
using System.Linq;
using System.Xml.Linq;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public static class Navigation
  {
    public static void Start(ref XElement xTest)
    {
      OnStart(ref xTest);
    }

    public static void Next(ref XElement xTest)
    {
      OnNext(ref xTest);
    }

    public static void Skip(ref XElement xItem)
    {
      OnSkip(ref xItem);
    }

    public static void Mark(ref XElement xItem)
    {
      OnMark(ref xItem);
    }

    public static void Reset(ref XElement xItem)
    {
      OnReset(ref xItem);
    }

    public static XElement GetCurrent(ref XElement xTest)
    {
      return OnGetCurrentItem(ref xTest);
    }

    private static void OnNext(ref XElement xTest)
    {
      var xItem = OnGetCurrentItem(ref xTest);
      OnGrading(ref xItem);
      // The graded item is left answered and no longer current; the search for the current item
      // then makes the next unseen, unanswered item current.
      if (xItem != null)
      {
        xItem.SetAttributeValue("answered", "1");
        xItem.SetAttributeValue("current", "0");
      }
      OnGetCurrentItem(ref xTest);
    }

    private static void OnAttempts(ref XElement xItem)
    {
      XAttribute visits = null;
      if (xItem.HasAttributes)
      {
        visits = xItem.Attributes()
                      .Where(it => it.Name == "attempts")
                      .FirstOrDefault();
        if (visits == null)
        {
          visits = new XAttribute("attempts", "1");
          xItem.Add(visits);
        }
        else
        {
          // Counts visits as text. This runs only when the element already has at least one
          // attribute.
          visits.SetValue(Convert.ToString(Convert.ToInt32(visits.Value) + 1));
        }
      }
    }

    private static void OnSkip(ref XElement xItem)
    {
      if (xItem.HasAttributes)
        xItem.SetAttributeValue("skipped", "1");
    }

    private static void OnMark(ref XElement xItem)
    {
      if (xItem.HasAttributes)
        xItem.SetAttributeValue("marked", "1");
    }

    private static void OnStart(ref XElement xTest)
    {
      var xItem = OnGetCurrentItem(ref xTest);
      if (xItem == null)
      {
        // Every child element must carry a current attribute, or .Value throws. With no match
        // there is no item to start.
        xItem = xTest.Elements()
                     .Where(it => it.Attribute("current").Value == "0")
                     .FirstOrDefault();
        if (xItem == null)
          return;
        if (xItem.HasAttributes)
        {
          // Parses the id only for its side effect: a missing or non-numeric id throws here.
          Convert.ToInt32(xItem.Attribute("id").Value);
        }
      }
      else
      {
        if (xItem.HasAttributes)
        {
          Convert.ToInt32(xItem.Attribute("id").Value);
        }
      }
      // Starting always clears obtained, correct and skipped on the chosen item and isCorrect on
      // its children.
      OnReset(ref xItem);
    }

    private static Int32 OnGetCurrentId(ref XElement xTest)
    {
      var xItem = OnGetCurrentItem(ref xTest);
      var id = 0;
      // Throws if no item is current or unseen, because xItem is null.
      if (xItem.HasAttributes)
      {
        id = Convert.ToInt32(xItem.Attribute("id").Value);
      }
      return id;
    }

    /// <summary>
    ///   Looks through A test for the item that has been marked as 'current' and then returns it as an XElement
    /// </summary>
    /// <param name="xTest">The test to search</param>
    /// <returns>The XElement marked for display</returns>
    private static XElement OnGetCurrentItem(ref XElement xTest)
    {
      var xItem = xTest.Elements()
                   .Where(it => it.Attribute("current").Value == "1")
                   .FirstOrDefault();
      if (xItem == null)
      {
        // try and find the next item that has not been seen in the test
        // This item will naturally be the first unseen and unanswered item in the test
        try
        {
          // The first element with current, answered and correct all "0" is the first unseen,
          // unanswered item in document order. Any child missing one of these attributes makes
          // this throw.
          xItem = xTest.Elements()
                       .Where(
                         it =>
                           (it.Attribute("current").Value == "0") && (it.Attribute("answered").Value == "0") &&
                           (it.Attribute("correct").Value == "0")).FirstOrDefault();
        }
        catch (Exception)
        {
          throw;
        }
        // Having found the item, reset it to current and convert to first question
        if ((xItem != null) && xItem.HasAttributes)
        {
          // This marks the item as current, so later calls return it through the first query
          // rather than searching again.
          xItem.Attribute("current").SetValue("1");
          OnReset(ref xItem);
        }
      }
      return xItem;
    }

    private static void OnReset(ref XElement xItem)
    {
      if (xItem.HasAttributes)
      {
        xItem.SetAttributeValue("obtained", "0");
        xItem.SetAttributeValue("correct", "0");
        xItem.SetAttributeValue("skipped", "0");
      }
      if (xItem.HasElements)
      {
        OnResetPoints(ref xItem);
      }
    }

    private static void OnResetPoints(ref XElement xItem)
    {
      foreach (var xPoint in xItem.Elements())
        if (xPoint.HasAttributes)
          xPoint.SetAttributeValue("isCorrect", "0");
    }

    private static void OnGradingPoints(ref XElement xItem)
    {
    }

    private static void OnGrading(ref XElement xItem)
    {
    }
  }
}

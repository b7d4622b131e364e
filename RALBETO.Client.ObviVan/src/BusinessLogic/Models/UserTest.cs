/*
 * Extends Test with per-user state for taking and reviewing a practice test: attempt limits,
 * sample documents and resources read from XML, and an XML question guide whose question elements
 * carry flags such as current, displayOrder and isCorrect. Question lookups go through the
 * inherited Questions list by id, and GetCurrentQuestion first finds that id in the guide. Rate
 * counts point elements in the guide into FinalScore. SetReviewQuestions rebuilds the guide and
 * question list from a chosen subset and switches the test into review mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Items;
using RALBETO.Client.ObviVan.BusinessLogic.Managers;
using RALBETO.Client.ObviVan.DataAccess;
using RALBETO.Client.Models;
using RALBETO.Client.Models.BaseClasses;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public class UserTest : Test
  {
    public UserTest()
    {
      MaxAttempt = 0;
      Attempt = 0;

      Resources = null;
      SampleDocs = null;

      if (!ClientSettings.Instance.IsValidationTool)
        IsRunningReviewQuestions = false;
    }

    public UserTest(long userTestId)
      : this()
    {
      UserTestId = userTestId;
    }

    public UserTest(long userTestId, string testname)
      : this(userTestId)
    {
      Name = testname;
    }

    #region Public Properties

    public int Attempt { get; set; }
    public bool IsRunningReviewQuestions { get; set; }
    public int MaxAttempt { get; set; }

    [Obsolete("Appears that this property is not used in throughout the entire project.")]
    public int RemainingQuestions { get; set; }
    public List<ResourceItem> Resources { get; private set; }
    public bool ReviewQuestions { get; set; }
    public List<string> SampleDocs { get; private set; }
    public ETestStatus Status { get; set; }
    public long UserTestId { get; private set; }

    #endregion

    #region Private Methods

    /// <summary>
    /// Unlike AddSampleDocs, this takes every child's Resource attribute regardless of IsTemp and
    /// leaves Resources untouched; each child needs that attribute because Value is read directly.
    /// </summary>
    public override void AddOutlookDocs(XElement samDocs)
    {
       SampleDocs = null;
       if (samDocs == null) return;

       var docs = samDocs.Elements().Select(i => i.Attribute("Resource").Value).ToList();
       if (docs.Count > 0) SampleDocs = docs;
    }

    #endregion

    public override string ToString()
    {
      return string.Format("({0})", UserTestId);
    }

    public void AddAttempts(int maxAttempts, int attempts)
    {
      MaxAttempt = maxAttempts;
      Attempt = attempts;
    }
    /// <summary>
    /// SampleDocs gets only children marked IsTemp="1", while Resources gets every child with its
    /// TypeId converted to EResourceType. Both are null when samDocs is null, but Resources is an
    /// empty list when samDocs has no children.
    /// </summary>
    public void AddSampleDocs(XElement samDocs)
    {
      SampleDocs = null;

      if (samDocs != null )
      {
         var docs = samDocs.Elements()
                             .Where(sd => (string)sd.Attribute("IsTemp") == "1")
                             .Select(s => (string)s.Attribute("Resource")).ToList();

         if (docs.Count > 0) SampleDocs = docs;
      }

      Resources = null;
      if (samDocs != null)
      {
        Resources = new List<ResourceItem>();
        foreach (XElement doc in samDocs.Elements())
        {
          Resources.Add(new ResourceItem((string)doc.Attribute("Resource"), (EResourceType)(Int16)(int)doc.Attribute("TypeId")));
        }
      }
    }

    public IQuestion GetCurrentQuestion()
    {
      return OnGetQuestion(GetCurrentQuestionId());
    }

    public int GetCurrentQuestionId()
    {
      // Falls back to the first question when none is flagged current, and to 0 when the guide has
      // no questions; 0 then makes GetCurrentQuestion return null unless a question has id 0.
      int id = 0;

      var xQues = PracticeTestTestGuide.Elements("question")
                           .FirstOrDefault(ques => ques.Attribute("current").GetValue<int>() == 1);

      if (xQues == null)
      {
        xQues = PracticeTestTestGuide.Elements("question").FirstOrDefault();

        if (xQues != null)
          id = xQues.Attribute("id").GetValue<int>();

      }
      else
        id = xQues.Attribute("id").GetValue<int>();

      return id;
    }

    public IQuestion GetQuestion(int id)
    {
      return OnGetQuestion(id);
    }

    public void Rate()
    {
      // This default score (0 of 0, minimum 600) stays in place when there is no guide, no point
      // elements or an exception, so FinalScore is set after every call.
      FinalScore = new Score(0, 0, 600);

      try
      {
        if (PracticeTestTestGuide == null) return;

        var points = PracticeTestTestGuide.Elements("question").Elements("point").ToArray();

        if (points.Length == 0) return;

        FinalScore = new Score(points.Length,
                               points.Count(p => (string)p.Attribute("isCorrect") == "1"),
                               MinScore);
      }
      catch (Exception ex)
      {
        var logger = LoggingService.Instance.GetLogger(typeof(UserTest));
        if (logger != null) logger.Error(@"An error occured in UserTest.Rate() while trying to rate", ex);
      }
    }

    public void SetReviewQuestions(List<long> selectedQuestionIds)
    {
      if (selectedQuestionIds == null) return;
      if (PracticeTestTestGuide == null) return;
      if (Questions == null) return;

      XElement newGuide = new XElement("test",
                                new XAttribute("id", "0"),
                                new XAttribute("h", "0"),
                                new XAttribute("m", "0"),
                                new XAttribute("s", "0")
                                     );

      List<IQuestion> newQuestions = new List<IQuestion>();
      // count advances only when a question is found in both the guide and Questions, so
      // displayOrder has no gaps: ids 7, 3, 9 with 3 missing from Questions become orders 1 and 2.
      int count = 1;

      foreach (long id in selectedQuestionIds)
      {
        XElement xQue = PracticeTestTestGuide.Elements("question")
                                .Where(e => e.Attribute("id").Value == Convert.ToString(id))
                                .SingleOrDefault();

        if (xQue != null)
        {
          // The reset alters the element in the current guide before it is added to newGuide, so
          // progress flags and correct marks are cleared for the review pass.
          XresetQuestion(ref xQue, count);
        }

        var q = Questions.Where(que => que.Id == id).SingleOrDefault();

        if (q != null && xQue != null)
        {
          newGuide.Add(xQue);
          q.Update(xQue);
          newQuestions.Insert(newQuestions.Count, q);

          count++;
        }
      }

      SetGuide(newGuide);
      AddQuestions(newQuestions);

      // Attempts and remaining time are zeroed and the mode is set to review with online
      // navigation, so ValidateAttempts returns false until attempts are set again.
      NumberOfQuestions = newQuestions.Count;
      Attempt = 0;
      MaxAttempt = 0;
      Mode = ETestMode.ModeReview;
      RemainingTime = new TestTime(0, 0, 0);
      ReviewModeOn = true;
      NaviMode = ENavigationMode.Online;
    }

    public bool ValidateAttempts()
    {
      return (Attempt < MaxAttempt);
    }

    private IQuestion OnGetQuestion(int id)
    {
      if (Questions == null) return null;

      return Questions.FirstOrDefault(q => q.Id == id);
    }

    /// <summary>
    /// Expects every listed attribute on the question and an isCorrect attribute on each child
    /// element; order becomes the question's displayOrder.
    /// </summary>
    private void XresetQuestion(ref XElement xQues, int order)
    {
      if (xQues == null) return;

      xQues.Attribute("displayOrder").SetValue(Convert.ToString(order));

      xQues.Attribute("obtained").SetValue("0");
      xQues.Attribute("correct").SetValue("0");
      xQues.Attribute("current").SetValue("0");
      xQues.Attribute("looked").SetValue("0");
      xQues.Attribute("skipped").SetValue("0");
      xQues.Attribute("marked").SetValue("0");
      xQues.Attribute("answered").SetValue("0");

      foreach (XElement xPoint in xQues.Elements())
      {
        xPoint.Attribute("isCorrect").SetValue("0");
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;
using RALBETO.VC.Engine.Dynamic.Code;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  /// <summary>
  /// A test as chosen and run: its description, clock, guide (the XML state of every question)
  /// and questions. UserTest adds the user's run of it.
  /// </summary>
  public class Test
  {
    public Test()
    {
    }

    public Test(long id, string name)
    {
      Id = id;
      Name = name;
    }

    #region Public Properties

    public long Id { get; set; }
    public string Name { get; set; }
    public string StrProducts { get; set; }
    public string Category { get; set; }
    public string Folder { get; set; }
    public long Version { get; set; }
    public ETestRunType TestRunType { get; set; }
    public TypeTest Type { get; set; }
    public ETestMode Mode { get; set; }
    public long MinScore { get; set; }
    public string StrMinScore { get; set; }
    public TestTime RemainingTime { get; set; }
    public TestTime ElapsedTime { get; set; }
    public int NumberOfQuestions { get; set; }
    public ENavigationMode NaviMode { get; set; }
    public XElement PracticeTestTestGuide { get; set; }
    public List<IQuestion> Questions { get; set; }
    public Score FinalScore { get; set; }
    public bool ReviewModeOn { get; set; }
    public XElement ProjectPoints { get; set; }

    /// <summary>
    /// The compiled validation code of a project test; set by the runner, cleared after grading.
    /// </summary>
    public Compiler CodeCompiler { get; private set; }

    #endregion

    public virtual void AddOutlookDocs(XElement samDocs)
    {
    }

    public void SetCompiler(Compiler compiler)
    {
      CodeCompiler = compiler;
    }

    public void SetGuide(XElement guide)
    {
      PracticeTestTestGuide = guide;
    }

    public void AddQuestions(List<IQuestion> questions)
    {
      Questions = questions;
    }

    public XElement GetXQuestion(long id)
    {
      if (PracticeTestTestGuide == null) return null;

      return PracticeTestTestGuide.Elements("question")
                                  .FirstOrDefault(q => q.Attribute("id").GetValue<long>() == id);
    }

    /// <summary>
    /// Copies the guide state of one question into its question object.
    /// </summary>
    public void UpdateQuestion(int id)
    {
      var question = Questions?.FirstOrDefault(q => q.Id == id);
      var xQuestion = GetXQuestion(id);

      if (question != null && xQuestion != null)
        question.Update(xQuestion);
    }

    public void UpdateQuestions(List<int> ids)
    {
      if (ids == null) return;

      foreach (int id in ids)
        UpdateQuestion(id);
    }

    /// <summary>
    /// Opens a question again: its guide entry is reset and made current.
    /// </summary>
    public void RetryQuestion(int id)
    {
      if (PracticeTestTestGuide == null) return;

      new TestGuideHelper(PracticeTestTestGuide).ResetQuestion(id);
      UpdateQuestion(id);
    }

    public void UpdateTimes(TimeSpan remaining, TimeSpan elapsed)
    {
      RemainingTime = new TestTime((int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
      ElapsedTime = new TestTime((int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
    }
  }
}

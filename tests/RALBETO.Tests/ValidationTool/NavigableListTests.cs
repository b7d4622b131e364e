using System;
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Interfaces;
using RALBETO.Client.ObviVan.BusinessLogic.VTool;
using Xunit;

namespace RALBETO.Tests.ValidationTool
{
    /// <summary>
    /// The validation tool's selection (WrapData) and the question cursor the code editor steps
    /// through (NavigableList), as VToolQuestionsSelection and CodeEditor use them.
    /// </summary>
    public class NavigableListTests
    {
        private static WrapData SelectionOf(params int[] ids)
        {
            // VToolQuestionsSelection.CreateQuestionsIdsGuide: <t><q id=".."/>…</t>.
            var guide = new XElement("t", ids.Select(id => new XElement("q", new XAttribute("id", id.ToString()))));
            return new WrapData { QuestionIdsXml = guide, Mode = 1 };
        }

        [Fact]
        public void EditorStepsThroughTheChosenQuestionsAndKeepsEditedScripts()
        {
            var selection = SelectionOf(12, 5, 30);
            Assert.Equal(new[] { 12, 5, 30 }, selection.QuestionIds);

            // CodeEditor.BindQuestions: one question per id, in the guide's order.
            var questions = new NavigableList<IQuestion>();
            questions.AddRange(selection.QuestionIds.Select(id => (IQuestion)new Question { Id = id, Name = "Q" + id, Script = "Return True" }));
            selection.Questions = questions;

            // First, then Previous wraps to the last question and Next wraps back to the first.
            selection.Questions.MoveFirst();
            Assert.Equal(12, selection.Questions.Current.Id);
            selection.Questions.MovePrevious();
            Assert.Equal(30, selection.Questions.Current.Id);
            selection.Questions.MoveNext();
            Assert.Equal(12, selection.Questions.Current.Id);
            selection.Questions.MoveNext();
            Assert.Equal(5, selection.Questions.Current.Id);

            // SaveSourceCode writes the editor text into the current question before each move;
            // the trial run (Loader) takes each script from SelectedData.Questions by id.
            selection.Questions.Current.Script = "Return New Object() {True}";
            selection.Questions.MoveLast();
            Assert.Equal(30, selection.Questions.Current.Id);
            Assert.Equal("Return New Object() {True}", selection.Questions.Single(q => q.Id == 5).Script);
            Assert.Equal("Return True", selection.Questions.Single(q => q.Id == 30).Script);
        }

        [Fact]
        public void NoQuestionsLeaveNoCurrentQuestion()
        {
            // An empty id list gives an empty list; CodeEditor.BindQuestions' MoveFirst then
            // reads Current, which throws into its catch (error dialog) instead of showing a script.
            var questions = new NavigableList<IQuestion>();
            questions.MoveFirst();
            Assert.Throws<ArgumentOutOfRangeException>(() => questions.Current);
            questions.MoveLast();
            Assert.Throws<ArgumentOutOfRangeException>(() => questions.Current);
        }
    }
}

using RALBETO.Client.Models.Enum;
using Xunit;

namespace RALBETO.Tests.TestTaking
{
    /// <summary>
    /// SaveComplete handles only Save and Complete; the callers send the other names.
    /// </summary>
    public class SyncActionTests
    {
        [Fact]
        public void EveryActionSentReachesAHandledCase()
        {
            Assert.Equal(ESyncAction.Complete, ESyncAction.Finish);   // FinalList, QuestionList
            Assert.Equal(ESyncAction.Save, ESyncAction.Autosave);     // Feedback
            Assert.Equal(ESyncAction.Save, ESyncAction.SaveRemote);   // ProjectTestRunner grade / time out
            Assert.Equal(ESyncAction.Save, ESyncAction.SaveLocal);    // ProjectTestRunner save
            Assert.NotEqual(ESyncAction.Save, ESyncAction.Complete);
        }
    }
}

/*
 * Describes one test with its product, version, mode, question count, time limit, pass mark, run
 * type and documents folder; both constructors only store values, and ToString gives the name.
 */
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// A test offered for selection, or a saved test of the user (ResultId, Saved, attempts).
    /// </summary>
    public class TestItem
    {
        /// <summary>
        /// Without arguments every number stays 0 and every string null until the setters fill
        /// them.
        /// </summary>
        public TestItem()
        {
        }

        public TestItem(long testId, string testName, long productId, string product, long version, ETestMode mode,
            int questions, int hrs, int min, int sec, long minScore, bool multiApp, ETestRunType runType, string docsFolder)
        {
            TestId = testId;
            TestName = testName;
            ProductId = productId;
            ProductName = product;
            Version = version;
            Mode = mode;
            Questions = questions;
            // The time limit is kept as separate parts: Hrs 1, Min 30, Sec 0 means ninety minutes.
            Hrs = hrs;
            Min = min;
            Sec = sec;
            MinScore = minScore;
            TestRunType = runType;
            DocsFolder = docsFolder;
        }

        public long TestId { get; set; }
        public string TestName { get; set; }
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public long Version { get; set; }
        public ETestMode Mode { get; set; }
        public int Questions { get; set; }
        public int Hrs { get; set; }
        public int Min { get; set; }
        public int Sec { get; set; }
        public long MinScore { get; set; }
        public ETestRunType TestRunType { get; set; }
        public string DocsFolder { get; set; }
        /// <summary>
        /// These four have no constructor parameter, so they keep their defaults unless set
        /// afterwards.
        /// </summary>
        public long ResultId { get; set; }
        public string Saved { get; set; }
        public int Attempt { get; set; }
        public int MaxAttempt { get; set; }

        public override string ToString()
        {
            // Null when TestName was never set.
            return TestName;
        }
    }
}

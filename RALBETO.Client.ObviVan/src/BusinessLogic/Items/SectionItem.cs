using System.Collections.Generic;
using System.Linq;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// One section (question or point) of a project's feedback with the points possible and
    /// earned; with a point list it also gives a per-point breakdown.
    /// </summary>
    public class SectionItem
    {
        public SectionItem(int number, string text, int possible, int earned)
            : this(number, text, possible, earned, null, false, false)
        {
        }

        public SectionItem(int number, string text, int possible, int earned, List<bool> points, bool isSubSection, bool showBreakdown)
        {
            Number = number;
            Text = text;
            Possible = possible;
            Earned = earned;
            Points = points;
            IsSubSection = isSubSection;
            ShowBreakdown = showBreakdown;
        }

        public int Number { get; set; }
        public string Text { get; set; }
        public int Possible { get; set; }
        public int Earned { get; set; }
        public List<bool> Points { get; set; }
        public bool IsSubSection { get; set; }
        public bool ShowBreakdown { get; set; }

        /// <summary>
        /// Each point as 1 (done) or 0, e.g. "1 0 1"; empty without a point list.
        /// </summary>
        public string PointListBreakdown
        {
            get
            {
                if (!ShowBreakdown || Points == null || Points.Count == 0) return string.Empty;
                return string.Join(" ", Points.Select(p => p ? "1" : "0"));
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}/{2})", Text, Earned, Possible);
        }
    }
}

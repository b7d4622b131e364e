namespace RALBETO.Client.ObviVan.Presentation.Messages
{
    /// <summary>
    /// Test double for the WPF dialog GMessageBoxPoints that TestGuideHelper.GradeIt shows when a
    /// question's script returns another number of results than it has points. Mono cannot load
    /// WPF, so the linked TestGuideHelper.cs is compiled against this class: it records the
    /// question id the dialog was shown for.
    /// </summary>
    public class GMessageBoxPoints
    {
        public static string LastShownFor { get; set; }

        public string BoundCode { get; set; }
        public bool Topmost { get; set; }

        public bool? ShowDialog()
        {
            LastShownFor = BoundCode;
            return true;
        }

        public void Activate()
        {
        }
    }
}

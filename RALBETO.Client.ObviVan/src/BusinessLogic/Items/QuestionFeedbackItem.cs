namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// The question a feedback page reports on, with the points scored.
    /// </summary>
    public class QuestionFeedbackItem
    {
        public int Id { get; set; }
        public string QuestionName { get; set; }
        public int Number { get; set; }
        public long Points { get; set; }
    }
}

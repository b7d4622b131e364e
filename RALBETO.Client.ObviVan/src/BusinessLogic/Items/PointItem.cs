namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// One instruction (point) of a question with whether the user did it right.
    /// </summary>
    public class PointItem
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string PointText { get; set; }
        public bool IsCorrect { get; set; }
    }
}

/*
 * Holds one question row: its id, name, position number and status, and shows number and name
 * together as its text.
 */
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// One row of a question list.
    /// </summary>
    public class QuestionItem
    {
        public int Id { get; set; }
        public string QuestionName { get; set; }
        public int Number { get; set; }
        public EQuestionStatus Status { get; set; }

        public override string ToString()
        {
            // For Number 3 and QuestionName "Save" this gives "3. Save".
            return string.Format("{0}. {1}", Number, QuestionName);
        }
    }
}

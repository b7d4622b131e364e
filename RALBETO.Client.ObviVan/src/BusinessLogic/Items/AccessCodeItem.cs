/*
 * Holds one access code's ids, code text, expiry, counts and display state for a listing or
 * activation screen. The long constructor fills the ids, code, expiry, counts and ADA flag. The
 * parameterless one leaves everything at its default for the caller to set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using RALBETO.Client.ObviVan.Annotations;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// One access code of the user, as listed and as entered for activation. Message changes
    /// while the code is validated, so its changes are raised.
    /// </summary>
    public class AccessCodeItem : INotifyPropertyChanged
    {
        private string _message;

        public AccessCodeItem()
        {
        }

        public AccessCodeItem(long codeId, long userCodeId, long userId, string code, short typeCodeId, short mode,
            short isAssociate, short reviewResults, string ucExpirationDate, int available, int used,
            long assocProdId, short isProctor, bool isAda)
        {
            Id = codeId;
            UserCodeId = userCodeId;
            UserId = userId;
            AccessCode = code;
            ExpirationDate = ucExpirationDate;
            Available = available;
            Used = used;
            IsAda = isAda;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public long Id { get; set; }
        public long UserCodeId { get; set; }
        public long UserId { get; set; }
        public string AccessCode { get; set; }
        public string ExpirationDate { get; set; }
        public long Available { get; set; }
        public long Used { get; set; }
        public bool IsAda { get; set; }
        public string MessageId { get; set; }
        public Visibility VisibleSpin { get; set; }

        public string Message
        {
            get { return _message; }
            // Raises on every assignment, even of the same value; CallerMemberName supplies
            // "Message" as the property name.
            set { _message = value; OnPropertyChanged(); }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscriber, the null-conditional call does nothing; the other properties
            // here do not raise, so bindings to them do not see later changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

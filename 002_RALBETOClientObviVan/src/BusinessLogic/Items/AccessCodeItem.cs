using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using RALBETO.Client.ObviVan.Annotations;

namespace RALBETO.Client.ObviVan.BusinessLogic.Items
{
    /// <summary>
    /// One access code of the user, as listed and as entered for activation. Message and the
    /// spinner change while the code is validated, so changes are raised.
    /// </summary>
    public class AccessCodeItem : INotifyPropertyChanged
    {
        private string _message;
        private string _messageId;
        private Visibility _visibleSpin;
        private string _accessCode;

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
            _accessCode = code;
            TypeCodeId = typeCodeId;
            Mode = mode;
            IsAssociate = isAssociate;
            ReviewResults = reviewResults;
            ExpirationDate = ucExpirationDate;
            Available = available;
            Used = used;
            AssocProdId = assocProdId;
            IsProctor = isProctor;
            IsAda = isAda;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public long Id { get; set; }
        public long UserCodeId { get; set; }
        public long UserId { get; set; }
        public short TypeCodeId { get; set; }
        public short Mode { get; set; }
        public short IsAssociate { get; set; }
        public short ReviewResults { get; set; }
        public string ExpirationDate { get; set; }
        public long Available { get; set; }
        public long Used { get; set; }
        public long AssocProdId { get; set; }
        public short IsProctor { get; set; }
        public bool IsAda { get; set; }

        public string AccessCode
        {
            get { return _accessCode; }
            set { _accessCode = value; OnPropertyChanged(); }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged(); }
        }

        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; OnPropertyChanged(); }
        }

        public Visibility VisibleSpin
        {
            get { return _visibleSpin; }
            set { _visibleSpin = value; OnPropertyChanged(); }
        }

        public override string ToString()
        {
            return AccessCode;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

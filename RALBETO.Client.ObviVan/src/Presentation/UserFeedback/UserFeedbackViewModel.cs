/*
 * A view model for a user feedback form that loads the feedback categories from the repository as
 * soon as it is built. It exposes categories, subcategories and a validity flag with change
 * notification for binding. It can also copy a screen region into a JPEG file in the temp folder.
 * The constructor starts the category load without waiting for it. When the repository call
 * completes, the Categories setter replaces the list and raises PropertyChanged so bound views
 * refresh; until then Categories is an empty list.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using RALBETO.Client.Common.Config;
using RALBETO.Client.Common.Extensions;
using RALBETO.Client.Common.Global;
using RALBETO.Client.Data;
using RALBETO.Client.Data.Repository;
using System.Collections.Generic;
using RALBETO.Client.Common.Annotations;
using RALBETO.Client.ObviVan.Helpers;
using Encoder = System.Drawing.Imaging.Encoder;
using Image = System.Drawing.Image;

namespace RALBETO.Client.ObviVan.Presentation.UserFeedback 
{
    public class UserFeedbackViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private IRalbetoRepository _ralbetoContext;
        private WebProxy _proxy;
        private List<string> _categories;
        private List<string> _subCategories;
        private List<string> _completeSubCategories;
        private bool _isValid;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public UserFeedbackViewModel(WebProxy proxy)
        {
            _categories = new List<string>();
            _proxy = proxy;
                     
            // The load is not awaited, so the constructor returns before the categories arrive;
            // _proxy is set first because the repository is created with it.
            GetCategories();
        }
      
        public async void GetCategories()
        {
            this.Categories = await RalbetoContext.GetUserFeedbackCategoriesAsync();
        }
        public IRalbetoRepository RalbetoContext
        {
            // Returns the stored repository if there is one, otherwise asks the factory for a
            // repository built with the current proxy.
            get { return _ralbetoContext ?? RepositoryFactory.Instance.CreateRalbetoRepository(_proxy); }
        }
        public List<string> Categories
        {
            get { return _categories; }
            set
            {
                // Equals compares list references here, so assigning the same list instance raises
                // nothing, while a new list with identical items still notifies.
                if (Equals(value, _categories)) return;
               _categories = value;
                RaisePropertyChanged();
            }
        }

        public List<string> SubCategories
        {
            get { return _subCategories; }
            set
            {
                if (Equals(value, _subCategories)) return;
                _subCategories = value;
                RaisePropertyChanged();
            }
        }
       
        public bool IsValid
        {
            get { return _isValid;}
            set
            {
                if (value == _isValid) return;
                _isValid = value;
                RaisePropertyChanged();
            }
        }
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public void PostUserFeedback()
        {
        }
        public void TakeScreenCapture(Size size, Point pointOrigin)
        {
            // CopyFromScreen copies a screen area of the given size, starting at pointOrigin, into
            // the bitmap's top-left corner; for example, size 800x600 at origin (100,50) copies
            // screen pixels 100 to 899 across and 50 to 649 down.
            Bitmap captureBitmap = new Bitmap(size.Width, size.Height); //Creating a New Bitmap object
            using (Graphics captureGraphics = Graphics.FromImage(captureBitmap))
            {
                captureGraphics.CopyFromScreen(pointOrigin, new Point(0, 0), size);
            }
            var encoder = this.GetEncoder(ImageFormat.Jpeg);

            // Create an Encoder object based on the GUID

            // for the Quality parameter category.
            System.Drawing.Imaging.Encoder myEncoder =
                System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter
            // objects. In this case, there is only one
            // EncoderParameter object in the array.
            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            // Quality 85 on the 0 to 100 JPEG scale gives a smaller file at the cost of some
            // detail.
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 85L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            MemoryStream ms = new MemoryStream();
            captureBitmap.Save(ms, encoder, myEncoderParameters);
            var rand = new Random();

            // rand.Next(0, 100000) yields 0 to 99999 for the file name, in the user's temp folder;
            // Create empties a file left by an earlier capture with the same name.
            using (System.IO.FileStream file = new FileStream(Path.Combine(Path.GetTempPath(), "TheBmp" + rand.Next(0, 100000) + ".Bmp"), FileMode.Create))
            {
                // Saving leaves the stream position at its end, so it is rewound to 0; otherwise
                // CopyTo would write nothing.
                ms.Position = 0;
                ms.CopyTo(file);
            }
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                // Returns the first codec whose FormatID equals the format's GUID, or null when
                // none matches.
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}

/*
 * Supplies the data for an About window: version, build date, three fixed web links and the
 * current user id, each as a property that raises a change notification only when its value
 * changes. The constructor sets them all once through their setters. A lazily created command
 * opens whatever string the view passes as its parameter.
 */
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media;
using WelvaTra.Revit.Rooms3D.Properties;
using WelvaTra.Shared.Revit;
using Image = System.Windows.Controls.Image;

namespace WelvaTra.Revit.Rooms3D
{
    public class AboutFormViewModel : BindableBase
    {
        #region fields and constructor

        private string _version;
        private string _buildDate;
        private string _appStoreUrl;
        private string _productPageUrl;
        private string _privacyPolicyUrl;
        private string _userId;
        private ICommand _requestNavigateUrl;

        /// <summary>
        /// Assigns through the setters rather than the fields, so each property raises one change
        /// notification during construction.
        /// </summary>
        public AboutFormViewModel()
        {
            Version = AssemblyUtils.AssemblyVersion;
            // The build date is stored as a resource string, parsed by the shared helper and shown
            // in short date form for the current culture.
            BuildDate = AssemblyUtils.GetBuildDateFromResourceString(Resources.BuildDate).ToShortDateString();
            AppStoreUrl = "https://apps.autodesk.com/RVT/en/Detail/Index?id=APP_STORE_ID";
            ProductPageUrl = "https://rooms-vendor.example/";
            PrivacyPolicyUrl = "https://rooms-vendor.example/app-store-privacy-policy/";

            // Shows "n/a" when the plugin holds no user id, so the bound text is not blank.
            UserId = Rooms3DPlugin.UserId ?? "n/a";
        }

        #endregion

        #region public properties

        public string Version
        {
            get { return _version; }
            set
            {
                // String equality is by value, so assigning the same text, or null over null,
                // returns here without a notification.
                if (Equals(value, _version)) return;
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        public string BuildDate
        {
            get { return _buildDate; }
            set
            {
                if (Equals(value, _buildDate)) return;
                _buildDate = value;
                OnPropertyChanged("BuildDate");
            }
        }

        public string AppStoreUrl
        {
            get { return _appStoreUrl; }
            set
            {
                if (Equals(value, _appStoreUrl)) return;
                _appStoreUrl = value;
                OnPropertyChanged("AppStoreUrl");
            }
        }

        public string ProductPageUrl
        {
            get { return _productPageUrl; }
            set
            {
                if (Equals(value, _productPageUrl)) return;
                _productPageUrl = value;
                OnPropertyChanged("ProductPageUrl");
            }
        }

        public string PrivacyPolicyUrl
        {
            get { return _privacyPolicyUrl; }
            set
            {
                if (Equals(value, _privacyPolicyUrl)) return;
                _privacyPolicyUrl = value;
                OnPropertyChanged("PrivacyPolicyUrl");
            }
        }

        public string UserId
        {
            get { return _userId; }
            set
            {
                if (Equals(value, _userId)) return;
                _userId = value;
                OnPropertyChanged("UserId");
            }
        }

        /// <summary>
        /// Built on first read and cached in the field, so every binding shares one command; the
        /// parameter is cast with "as", so a non-string parameter arrives as null.
        /// </summary>
        public ICommand RequestNavigateUrl => _requestNavigateUrl ?? (_requestNavigateUrl = new CCommand(t =>
        {
            OnRequestNavigateUrl(t as string);
        }, true));

        /// <summary>
        /// Process.Start hands the string to the shell, which opens a web address in the default
        /// browser.
        /// </summary>
        private void OnRequestNavigateUrl(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

        #endregion
    }
}

/*
 * Shows a community's tickets-and-fitness web page through a signed URL built from the resident
 * contact key, a millisecond UTC timestamp and the feature's shared secret. Selecting a community,
 * including the selection made in the constructor, saves it and its role, refreshes feature data,
 * resolves the contact key, and then either builds the URL or shows a dialog offering to email
 * customer service. If the app resumes more than five minutes after the last URL was built, the
 * URL is rebuilt with a fresh timestamp. Back removes the resume handler and navigates back, and a
 * shared flag turns the commands off while work runs.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PelraNor.ViewModels
{
    public class TicketsAndFitnessViewModel : BaseViewModel
    {
        private ObservableCollection<Community> _communities;
        private CommunityFeature _currentCommunityFeature;
        private bool _isNoDataForCommunity;
        private Community _selectedCommunity;
        public ICommand BackCommand { get; protected set; }

        /// <summary>
        /// The page starts blank and goes back to this value whenever the feature or the contact
        /// key is missing.
        /// </summary>
        private string _ticketsUrl = "about:blank";
        /// <summary>
        /// Empty until CheckFeatureAvailable resolves it; the resume handler and
        /// UpdateUrlForCurrentContactKey reuse this cached value.
        /// </summary>
        private string _currentuserContactKey = "";

        /// <summary>
        /// MinValue means no URL has been built yet, so the resume handler does nothing until
        /// UpdateTicketsAndFitness sets a real time.
        /// </summary>
        public DateTime StartSessionTime { get; set; } = DateTime.MinValue;
        public bool IsFirstLoadWebView { get; set; } = false;

        public TicketsAndFitnessViewModel()
        {
            // CanExecute reads the shared _canExecuteCommands flag, and CanExecuteCommands
            // re-evaluates it.
            BackCommand = new Command(Back, () => _canExecuteCommands);           
            Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);

            // Restores the saved community by Id and falls back to the first one, so at least one
            // community must exist; assigning SelectedCommunity here already starts the feature
            // check.
            SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];

            // Back removes this subscription again.
            CommunityFeaturesHelper.FeaturesData.AppResumed += FeaturesData_AppResumed;
        }

        private async void FeaturesData_AppResumed(object sender, EventArgs e)
        {
            // For example, with a URL built at 10:00, a resume at 10:06 gives 6 > 5 and rebuilds
            // the URL, while a resume at 10:03 leaves it unchanged.
            if (StartSessionTime != DateTime.MinValue && (DateTime.Now - StartSessionTime).TotalMinutes > 5)
            {
                // iOS issue fix
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    await Task.Delay(200);

                UpdateTicketsAndFitness(_currentuserContactKey);
            }
        }

        public void Back()
        {
            // When Conn is not true the call does nothing.
            if (Conn == true)
            {
                CanExecuteCommands(false);
                CommunityFeaturesHelper.FeaturesData.AppResumed -= FeaturesData_AppResumed;
                // Navigation is not awaited, so commands are turned back on as soon as it starts.
                _ = NavigationManager.NavigateBack();
                CanExecuteCommands(true);               
            }
        }

        public ObservableCollection<Community> Communities
        {
            get => _communities;
            set => SetProperty(ref _communities, value);
        }

        public bool BackButtonIsVisible => true;

        public Community SelectedCommunity
        {
            get => _selectedCommunity;
            set
            {
                // Reassigning the same community skips persistence and the feature refetch.
                if (_selectedCommunity != value)
                {
                    SetProperty(ref _selectedCommunity, value);
                    // Community is derived from SelectedCommunity.Name, so it gets its own
                    // notification.
                    OnPropertyChanged(nameof(Community));
                    // The constructor reads this "Community" value back to restore the selection.
                    PropertiesManager.SetValue("Community", value);
                    PropertiesManager.SetValue("Role", value.Role);
                    // Not awaited, so the setter returns before features and the key are loaded.
                    CheckFeatureAvailable();
                }
            }
        }
        public string Community => SelectedCommunity.Name;
        /// <summary>
        /// The community picker arrow shows only when there is more than one community.
        /// </summary>
        public bool ArrowIsVisible => Communities.Count > 1;

        public bool IsNoDataForCommunity
        {
            get => _isNoDataForCommunity;
            set => SetProperty(ref _isNoDataForCommunity, value);
        }

        public string TicketsUrl
        {
            get => _ticketsUrl;
            set => SetProperty(ref _ticketsUrl, value);
        }

        /// <summary>
        /// Features are refreshed for the selected community first. Only when the tickets feature
        /// is active is it cached and the contact key resolved; an empty key opens the no-data
        /// dialog instead of loading the page. When the feature is inactive, TicketsUrl is left as
        /// it was. Busy is cleared and commands are turned back on in both branches.
        /// </summary>
        private async void CheckFeatureAvailable()
        {
            CanExecuteCommands(false);
            IsBusy = true;

            await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity, false);

            if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.TicketsAndFitnessMenuFeature))
            {
                _currentCommunityFeature = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.TicketsAndFitnessMenuFeature);

                CanExecuteCommands(false);
                IsBusy = true;

                _currentuserContactKey = await GetCurrentUserContactKey();

                if (!string.IsNullOrEmpty(_currentuserContactKey))
                {
                    UpdateTicketsAndFitness(_currentuserContactKey);
                }
                else
                {
                    ShowNoDataDialog();
                }

                CanExecuteCommands(true);
                IsBusy = false;
            }

            CanExecuteCommands(true);
            IsBusy = false;
        }

        /// <summary>
        /// The key stored on the community takes priority. Otherwise it is looked up by resident
        /// key and saved email, and a result of -1 becomes "" to mean no key.
        /// </summary>
        private async Task<string> GetCurrentUserContactKey()
        {
            if (_selectedCommunity.ResidentContactKey.HasValue)
                return _selectedCommunity.ResidentContactKey.Value.ToString();

            var rKey = await CurrentUserAdditionalDataHelper.GetResidentContactKey(_selectedCommunity.ResidentKey, PropertiesManager.GetValue<string>("Email"));

            return rKey == -1 ? "" : rKey.ToString();
        }

        /// <summary>
        /// Waits until the user taps Contact or Cancel, or until the popup is gone (checked every
        /// 50 ms), and then navigates back if the tickets page is still on top of the flyout's
        /// detail stack.
        /// </summary>
        private async void ShowNoDataDialog()
        {
            bool hasResult = false;
            await AlertMessageHelper.ShowAlertWithAction("", "We are sorry, your recreation and tickets account has not been set up. If you are a current resident of the community, please contact customer service for assistance.", Resource.Contact, Resource.Cancel, () =>
            {
                hasResult = true;
                OpenMailAssistance();
            },
            () =>
            {
                hasResult = true;
            });

            while(!hasResult)
            {
                await Task.Delay(50);

                if (!AlertMessageHelper.HasActivePopup())
                {
                    hasResult = true;
                }
            }

            if (Application.Current.MainPage is FlyoutPage masterPage)
            {
                if (masterPage.Detail is NavigationPage navDetail)
                {
                    // Compares the exact type, so a subclass of the page would not match.
                    if(navDetail.CurrentPage.GetType() == typeof(Views.TicketsAndFitnessPage))
                    {
                        try
                        {
                            // Not awaited, so this catch only sees exceptions thrown before the
                            // first await.
                            NavigationManager.NavigateBack();
                        }
                        catch { }
                    }
                }
            }
        }

        private async void OpenMailAssistance()
        {
            // The subject carries the community's resident key.
            string subject = $"Account #{SelectedCommunity.ResidentKey} not connecting to eTrak 3.0 from AllAccess";
            string[] recipients = new[] { "support@company.example" };

            var message = new EmailMessage
            {
                Subject = subject,
                BodyFormat = EmailBodyFormat.PlainText,
                To = new List<string>(recipients)
            };

            try
            {
                await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);

                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, "Email is not supported on this device", Resource.OK);
            }
        }

        /// <summary>
        /// Update url when user contact key was obtained
        /// </summary>
        public void UpdateUrlForCurrentContactKey()
        {
            // Relies on the cached key; an empty key or a missing feature blanks the page.
            UpdateTicketsAndFitness(_currentuserContactKey);
        }

        private void UpdateTicketsAndFitness(string userContactKey)
        {
            // All four conditions must hold; otherwise the no-data state is shown on a blank page.
            if (_currentCommunityFeature != null && _currentCommunityFeature.IsActive && !string.IsNullOrEmpty(_currentCommunityFeature.Endpoint) && !string.IsNullOrEmpty(userContactKey))
            {
                IsNoDataForCommunity = false;
                IsFirstLoadWebView = true;
                TicketsUrl = GenerateUrl(userContactKey);

                // Restarts the five-minute window that the resume handler checks.
                StartSessionTime = DateTime.Now;
            }
            else
            {
                IsNoDataForCommunity = true;
                TicketsUrl = "about:blank";
            }
        }

        /// <summary>
        /// Parameters are appended with '&amp;', so Endpoint must already carry a query string. For
        /// example, key "ab12" at time 123456 gives
        /// Endpoint&amp;vmsid=ab12&amp;time=123456&amp;auth=hash of "AB12123456" followed by the
        /// secret.
        /// </summary>
        private string GenerateUrl(string userContactKey)
        {
            //upperCase(RESIDENT_KEY) + upperCase(UNIX_UTC_TIMESTAMP_IN_MS) + SHARED_SECRET

            DateTime utcNow = DateTime.UtcNow;
            // Milliseconds since the Unix epoch. The same double is truncated to long for both the
            // URL and the hash, so the two timestamps agree.
            double unixTimestampInMilliseconds = (utcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

            return $"{_currentCommunityFeature.Endpoint}&vmsid={userContactKey}&time={(long)unixTimestampInMilliseconds}&auth={GetAuthHash(((long)unixTimestampInMilliseconds).ToString(), userContactKey)}";
        }

        private string GetAuthHash(string timeString, string userContactKey)
        {
            // Only the contact key is upper-cased; the timestamp and secret are appended unchanged
            // in this order.
            var authToken = userContactKey.ToUpper() + timeString + _currentCommunityFeature.SharedSecret;

            return HashingService.GetHash(authToken);
        }

        private void CanExecuteCommands(bool value)
        {
            // ShowMenuCommand comes from the base view model and is refreshed along with
            // BackCommand.
            _canExecuteCommands = value;
            ((Command)ShowMenuCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Supplied by the view; CheckJSFunc calls it without a null check, so it must be assigned
        /// first.
        /// </summary>
        public Func<string, Task<string>> EvaluateJavascript { get; set; }

        /// <summary>
        /// Runs isSessionValid() in the web page through EvaluateJavascript.
        /// </summary>
        public async void CheckJSFunc()
        {
            var result = await EvaluateJavascript("isSessionValid();");
        }
    }
}

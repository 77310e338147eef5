/*
 * Builds the address of a tickets page for the selected community and exposes it as TicketsUrl for
 * the view to load. The constructor restores the community stored under "Community", matched by
 * Id, or else takes the first listed one, so the community list must not be empty. Setting
 * SelectedCommunity stores the community and its role, then runs CheckFeatureAvailable. When the
 * menu feature is active, that method finds a resident contact key, serializes user fields to
 * JSON, encrypts the JSON and appends it as the code parameter. With no contact key it shows a
 * dialog that offers an email to support and then navigates back.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PelraNor.ViewModels;

public class Etrack30ViewModel : BaseViewModel
{
	private ObservableCollection<Community> _communities;

	private CommunityFeature _currentCommunityFeature;

	private bool _isNoDataForCommunity;

	private Community _selectedCommunity;

	public ICommand BackCommand { get; protected set; }

	/// <summary>
	/// about:blank keeps the web view on an empty page until CheckFeatureAvailable builds the real
	/// address.
	/// </summary>
	private string _ticketsUrl = "about:blank";

	private string _currentuserContactKey = "";

	public Etrack30ViewModel()
	{
		// Back comes from the base view model; CanExecuteCommands toggles the flag this predicate
		// reads, which blocks going back while features load.
		BackCommand = new Command(Back, () => _canExecuteCommands);

		Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
		SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
	}

	public string TicketsUrl
	{
		get => _ticketsUrl;
		set => SetProperty(ref _ticketsUrl, value);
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
			// The guard keeps a repeated assignment of the same community from storing it again
			// and rerunning the feature check.
			if (_selectedCommunity != value)
			{
				SetProperty(ref _selectedCommunity, value);
				// Community is derived from SelectedCommunity.Name, so its change has to be raised
				// by hand.
				OnPropertyChanged("Community");
				PropertiesManager.SetValue("Community", value);
				PropertiesManager.SetValue("Role", value.Role);
				CheckFeatureAvailable();
			}
		}
	}

	public string Community => SelectedCommunity.Name;

	public bool ArrowIsVisible => Communities.Count > 1;

	public bool IsNoDataForCommunity
	{
		get => _isNoDataForCommunity;
		set => SetProperty(ref _isNoDataForCommunity, value);
	}

	/// <summary>
	/// Runs as async void from the setter, so commands stay disabled until it finishes. If the
	/// feature is inactive, TicketsUrl keeps its previous value.
	/// </summary>
	private async void CheckFeatureAvailable()
	{
		CanExecuteCommands(false);
		IsBusy = true;
		await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity, false);

		if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.Etrack_3_0MenuFeature))
		{
			_currentCommunityFeature = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.Etrack_3_0MenuFeature);

            // -1 means no key was found. A key stored on the community is used first; otherwise
            // one is looked up by resident key and the stored email.
            int contactKey = -1;
            if (_selectedCommunity.ResidentContactKey != null)
                contactKey = _selectedCommunity.ResidentContactKey.Value;
            else
            {
                contactKey = await CurrentUserAdditionalDataHelper.GetResidentContactKey(_selectedCommunity.ResidentKey, PropertiesManager.GetValue<string>("Email"));
            }

            if (contactKey != -1)
            {

                var userData = new
                {
                    FirstName = PropertiesManager.GetValue<string>("FirstName").ToString(),
                    LastName = PropertiesManager.GetValue<string>("LastName").ToString(),
                    Email = PropertiesManager.GetValue<string>("Email"),
                    UserId = PropertiesManager.GetValue<long>("UserId"),
                    ResidentKey = _selectedCommunity.ResidentKey,
                    ResidentContactKey = contactKey,
                    CommunityId = _selectedCommunity.CommunityId,
                    Endpoint = _currentCommunityFeature.Endpoint
                };
                // The encrypted JSON of the anonymous object is the only user data carried in the
                // address.
                var query = AesService.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(userData));

                TicketsUrl = Constants.IdpUrl + "mobileclient/preauthredirect" + "?code=" + query;
            }
            else
            {
                ShowNoDataDialog();
            }
        }
		// Reached whether or not the feature is active, so the commands always come back on.
		CanExecuteCommands(true);
		IsBusy = false;
	}

	private async void ShowNoDataDialog()
	{
		bool hasResult = false;

		await AlertMessageHelper.ShowAlertWithAction("",
			"We are sorry, your recreation and tickets account has not been set up. If you are a current resident of the community, please contact customer service for assistance.",
			Localization.Resource.Contact,
			Localization.Resource.Cancel,
			actionAccept: () =>
			{
				hasResult = true;
				OpenMailAssistance();
			},
			actionCancel: () =>
			{
				hasResult = true;
			});

		// Polls every 50 ms until a button callback sets hasResult or no popup remains active, so
		// navigation waits for the dialog to close.
		while (!hasResult)
		{
			await Task.Delay(50);
			if (!AlertMessageHelper.HasActivePopup())
			{
				hasResult = true;
			}
		}

		if (Microsoft.Maui.Controls.Application.Current.MainPage is FlyoutPage masterPage)
		{
			if (masterPage.Detail is NavigationPage navDetail)
			{
				// Goes back only when the eTrack page is still on top, so it never pops a page
				// the user has already left.
				if (navDetail.CurrentPage.GetType() == typeof(Etrack30Page))
				{
					try
					{
						NavigationManager.NavigateBack();
					}
					catch { }
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when offline; the subject carries the resident key so support can find the
	/// account.
	/// </summary>
	private async void OpenMailAssistance()
	{
		if (Conn)
		{
			try
			{
                string subject = $"Account #{SelectedCommunity.ResidentKey} not connecting to eTrak 3.0 from AllAccess";

                List<string> emails = new List<string> { "support@assistance.example" };
                var message = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage
                {
                    Subject = subject,
                    BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.PlainText,
                    To = emails
                };

                await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);
            }
			catch (Exception ex)
			{
				// Any failure to compose the email is reported with the same alert.
				await AlertMessageHelper.ShowAlert(string.Empty, "Email is not supported on this device", Localization.Resource.OK);
			}
        }
	}

	/// <summary>
	/// ShowMenuCommand comes from the base view model and is gated by the same flag.
	/// </summary>
	private void CanExecuteCommands(bool value)
	{
		_canExecuteCommands = value;
		((Command)ShowMenuCommand).ChangeCanExecute();
		((Command)BackCommand).ChangeCanExecute();
	}
}

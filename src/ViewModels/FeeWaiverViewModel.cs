/*
 * Collects a fee waiver request for the selected community and posts it through RestManager.
 * Choosing a community stores it and its role, then refreshes its features. When the fee waiver
 * feature is active, email and daytime phone are prefilled, from the resident directory when
 * connected or from stored values offline. Submit checks required fields and email format, then
 * sends the request with the community and user id read back from stored properties. On success it
 * confirms, lets the OK action offer a rating, and returns to the landing page. One
 * _canExecuteCommands flag, toggled by CanExecuteCommands, disables every command while work runs.
 */
using PelraNor.Behaviours;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PelraNor.ViewModels;

public class FeeWaiverViewModel : BaseViewModel
{
	private string _feeType;

	private string _amount;

	private string _emailAddress;

	private string _reasonForRequest;

	private string _dayTimePhoneNumber;

	private ObservableCollection<Community> _communities;

	private Community _community;

	private List<string> _feeTypeItems;

	private string _userId;

	public ICommand CancelCommand { get; protected set; }

	public ICommand SubmitCommand { get; protected set; }

	public FeeWaiverViewModel()
	{
		CancelCommand = new Command(Back, new Func<bool>(() => _canExecuteCommands));
		SubmitCommand = new Command(Submit, new Func<bool>(() => _canExecuteCommands));

		// The chosen string is sent unchanged as FeeType.
		FeeTypeItems = new List<string> {
			"Late Fee",
			"Lien Fee",
			"Demand Fee",
			"Violation Fine"
		};

		// Commands start disabled; the SelectedCommunity assignment below runs
		// CheckFeatureAvailable, which enables them again once features are refreshed.
		CanExecuteCommands(false);

		Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
		SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
	}

	public Community SelectedCommunity
	{
		get => _community;
		set
		{
			// Only a different community reference stores the value again and reruns the feature
			// check.
			if (_community != value)
			{
				_community = value;
				OnPropertyChanged("SelectedCommunity");
				OnPropertyChanged("Community");
				PropertiesManager.SetValue("Community", value);
				PropertiesManager.SetValue("Role", value.Role);
				CheckFeatureAvailable();
			}
		}
	}

	public string Community => SelectedCommunity.Name;

	public bool ArrowIsVisible => Communities.Count > 1;

	public ObservableCollection<Community> Communities
	{
		get
		{
			return _communities;
		}
		set
		{
			if (_communities != value)
			{
				_communities = value;
				OnPropertyChanged("Communities");
			}
		}
	}

	public string DayTimePhoneNumber
	{
		get
		{
			return _dayTimePhoneNumber;
		}
		set
		{
			if (_dayTimePhoneNumber != value)
			{
				_dayTimePhoneNumber = value;
				OnPropertyChanged("DayTimePhoneNumber");
			}
		}
	}

	public string EmailAddress
	{
		get
		{
			return _emailAddress;
		}
		set
		{
			if (_emailAddress != value)
			{
				_emailAddress = value;
				OnPropertyChanged("EmailAddress");
			}
		}
	}

	public string Amount
	{
		get
		{
			return _amount;
		}
		set
		{
			if (_amount != value)
			{
				_amount = value;
				OnPropertyChanged("Amount");
			}
		}
	}

	public string ReasonForRequest
	{
		get
		{
			return _reasonForRequest;
		}
		set
		{
			if (_reasonForRequest != value)
			{
				_reasonForRequest = value;
				OnPropertyChanged("ReasonForRequest");
			}
		}
	}

	public string SelectedFeeType
	{
		get
		{
			return _feeType;
		}
		set
		{
			if (_feeType != value)
			{
				_feeType = value;
				OnPropertyChanged("SelectedFeeType");
			}
		}
	}

	public List<string> FeeTypeItems
	{
		get
		{
			return _feeTypeItems;
		}
		set
		{
			_feeTypeItems = value;
			OnPropertyChanged("FeeTypeItems");
		}
	}

	/// <summary>
	/// Runs as async void, so the fields fill in after the caller has returned.
	/// </summary>
	private async void FillContacts(Community community)
	{
		if (Conn)
		{
			IsBusy = true;
            CanExecuteCommands(false);
            var residentContacts = await ResidentDirectoryProfileHelper.GetResidentDirectoryContacts(community);
			EmailAddress = residentContacts.Email;
			DayTimePhoneNumber = residentContacts.Phone;
			CanExecuteCommands(true);
			IsBusy = false;
		}
		else
		{
			EmailAddress = PropertiesManager.GetValue<string>("Email");
			// Offline, the phone comes from the community with parentheses removed, e.g. "(555)
			// 123-4567" becomes "555 123-4567".
			DayTimePhoneNumber = community.Phone?.Replace("(", "").Replace(")", "");
		}
	}

	/// <summary>
	/// Does nothing when offline. A failed validation sends nothing and keeps the entered values.
	/// </summary>
	private async void Submit()
	{
		if (Conn)
		{
			CanExecuteCommands(false);
			IsBusy = true;
			if (ModelIsValid())
			{
				// These are stored values that the SelectedCommunity setter keeps in step; writing
				// the field directly raises no change notification.
				_community = PropertiesManager.GetValue<Community>("Community");
				_userId = PropertiesManager.GetValue<long>("UserId").ToString();
				var response = await new RestManager().FeeWaiver(new FeeWaiver
				{
					Community = _community,
					UserId = _userId,
					FeeType = SelectedFeeType,
					Amount = Amount,
					DaytimePhone = DayTimePhoneNumber,
					EmailAddress = EmailAddress,
					ReasonForRequest = ReasonForRequest
				});
				// A failed response is reported only if the connection is still up.
				if (response.IsSuccessStatusCode)
				{
                    await AlertMessageHelper.ShowAlertWithAction
                    (
                        "",
                        Localization.Resource.FeeWaiverSubmitted,
                        Localization.Resource.OK, 
						async () =>{
							// The short wait lets the confirmation close before the rate dialog
							// may appear.
							await Task.Delay(200);
							RateHelper.ShowRateDialogIfNeed();
						}
                    );
                    NavigationManager.GoToExistingLandingPage();
                }
				else if(Conn)
				{
                    await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.", Localization.Resource.OK);
                }
			}
			IsBusy = false;
			CanExecuteCommands(true);
		}
	}

	/// <summary>
	/// Empty fields are checked before email format, so one alert is shown at a time. The phone
	/// number is not required. The alerts are not awaited.
	/// </summary>
	private bool ModelIsValid()
	{
		var bIsValid = true;
		if (string.IsNullOrEmpty(SelectedFeeType) || string.IsNullOrEmpty(Amount) || string.IsNullOrEmpty(EmailAddress) || string.IsNullOrEmpty(ReasonForRequest))
		{
			AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Localization.Resource.AllFieldsAreRequired, Localization.Resource.OK);
			return bIsValid = false;
		}
		if (!EmailValidation.IsValid(EmailAddress))
		{
			AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Localization.Resource.IncorrectEmailAddress, Localization.Resource.OK);
			return bIsValid = false;
		}
		return bIsValid;
	}

	private void CanExecuteCommands(bool value)
	{
		_canExecuteCommands = value;
		((Command)CancelCommand).ChangeCanExecute();
		((Command)SubmitCommand).ChangeCanExecute();
		((Command)ShowMenuCommand).ChangeCanExecute();
		((Command)BackCommand).ChangeCanExecute();
	}

	/// <summary>
	/// Commands are enabled before the feature check, so they work even when the fee waiver feature
	/// is inactive and the contact fields stay empty.
	/// </summary>
	private async void CheckFeatureAvailable()
	{
		CanExecuteCommands(false);
		IsBusy = true;
		await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
		IsBusy = false;
		CanExecuteCommands(true);
		if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.FeeWaiverMenuFeature))
		{
			FillContacts(_community);
		}
	}
}

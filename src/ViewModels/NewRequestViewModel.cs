/*
 * Backs the form for a new architectural request for one community, fixed at construction. Contact
 * details are prefilled from the resident directory. Attachments go into three lists, and the add
 * commands pick the list from a string command parameter. Submit validates, including the
 * confirmation checkbox, then posts everything in one ArchitecturalSubmission. On success it runs
 * the caller's callback and navigates back.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PelraNor.Behaviours;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// A new architectural request for the community it is opened with: contact details, the request,
/// and three attachment lists ("files", "colors", "plots"). Sending needs the confirmation.
/// </summary>
public class NewRequestViewModel : FormBaseViewModel
{
    /// <summary>
    /// The community is set once and never changes; this form has no picker.
    /// </summary>
    readonly Community _community;
    /// <summary>
    /// May be null; it is invoked with ?. after a successful submit.
    /// </summary>
    readonly Action _submitted;
    string _dayTimePhoneNumber;
    string _emailAddress;
    string _requestType;
    string _materialsToBeUsed;
    bool _isSampleToBeSentIn;
    string _colorsToBeUsed;
    bool _isViewFence;
    string _additionalNotes = "";
    bool _isConfirmed;

    public ICommand FileAddToListCommand { get; protected set; }
    public ICommand PickPhotoToListCommand { get; protected set; }
    public ICommand TakePhotoToListCommand { get; protected set; }
    public ICommand OpenAttachmentFilesCommand { get; protected set; }
    public ICommand OpenAttachmentColorsCommand { get; protected set; }
    public ICommand OpenAttachmentPlotsCommand { get; protected set; }
    public ICommand FileRemoveFromFilesCommand { get; protected set; }
    public ICommand FileRemoveFromColorsCommand { get; protected set; }
    public ICommand FileRemoveFromPlotsCommand { get; protected set; }
    public ICommand CancelCommand { get; protected set; }
    public ICommand SubmitCommand { get; protected set; }

    /// <summary>submitted runs after the server took the request, before the page goes back.</summary>
    public NewRequestViewModel(Community community, Action submitted)
    {
        _community = community;
        _submitted = submitted;
        // The command parameter names the target list ("colors", "plots", anything else for the
        // general files); the helper method supplies the attachment.
        FileAddToListCommand = new Command<string>(key => AddAttachment(ListFor(key), AttachmentsHelper.GetFileForAttachment), _ => _canExecuteCommands);
        PickPhotoToListCommand = new Command<string>(key => AddAttachment(ListFor(key), AttachmentsHelper.PickPhotoForAttachment), _ => _canExecuteCommands);
        TakePhotoToListCommand = new Command<string>(key => AddAttachment(ListFor(key), AttachmentsHelper.TakePhotoForAttachment), _ => _canExecuteCommands);
        // Each open command passes its own list along with the tapped file.
        OpenAttachmentFilesCommand = new Command<LocalFile>(file => OpenAttachment(Files, file), _ => _canExecuteCommands);
        OpenAttachmentColorsCommand = new Command<LocalFile>(file => OpenAttachment(ColorFiles, file), _ => _canExecuteCommands);
        OpenAttachmentPlotsCommand = new Command<LocalFile>(file => OpenAttachment(PlotPlans, file), _ => _canExecuteCommands);
        // Removal is a plain collection remove; a file not in the list leaves it unchanged.
        FileRemoveFromFilesCommand = new Command<LocalFile>(file => Files.Remove(file), _ => _canExecuteCommands);
        FileRemoveFromColorsCommand = new Command<LocalFile>(file => ColorFiles.Remove(file), _ => _canExecuteCommands);
        FileRemoveFromPlotsCommand = new Command<LocalFile>(file => PlotPlans.Remove(file), _ => _canExecuteCommands);
        CancelCommand = new Command(Back, () => _canExecuteCommands);
        SubmitCommand = new Command(Submit, () => _canExecuteCommands);
        // Runs without being awaited, so the constructor returns before the contact fields are
        // filled.
        FillContacts();
    }

    public string DayTimePhoneNumber
    {
        get => _dayTimePhoneNumber;
        set => SetProperty(ref _dayTimePhoneNumber, value);
    }

    public string EmailAddress
    {
        get => _emailAddress;
        set => SetProperty(ref _emailAddress, value);
    }

    public string RequestType
    {
        get => _requestType;
        set => SetProperty(ref _requestType, value);
    }

    public string MaterialsToBeUsed
    {
        get => _materialsToBeUsed;
        set => SetProperty(ref _materialsToBeUsed, value);
    }

    public bool IsSampleToBeSentIn
    {
        get => _isSampleToBeSentIn;
        set => SetProperty(ref _isSampleToBeSentIn, value);
    }

    public string ColorsToBeUsed
    {
        get => _colorsToBeUsed;
        set => SetProperty(ref _colorsToBeUsed, value);
    }

    public bool IsViewFence
    {
        get => _isViewFence;
        set => SetProperty(ref _isViewFence, value);
    }

    public string AdditionalNotes
    {
        get => _additionalNotes;
        set => SetProperty(ref _additionalNotes, value);
    }

    public bool IsConfirmed
    {
        get => _isConfirmed;
        set => SetProperty(ref _isConfirmed, value);
    }

    /// <summary>
    /// Any other key, including null, maps to Files.
    /// </summary>
    ObservableCollection<LocalFile> ListFor(string key) => key switch
    {
        "colors" => ColorFiles,
        "plots" => PlotPlans,
        _ => Files,
    };

    async void FillContacts()
    {
        // Offline, the contact fields are left empty for the user to fill.
        if (Conn)
        {
            IsBusy = true;
            CanExecuteCommands(false);
            var contacts = await ResidentDirectoryProfileHelper.GetResidentDirectoryContacts(_community);
            EmailAddress = contacts.Email;
            DayTimePhoneNumber = contacts.Phone;
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    async void Submit()
    {
        // Validation runs before the commands are disabled, unlike the maintenance form.
        if (Conn && ModelIsValid())
        {
            CanExecuteCommands(false);
            IsBusy = true;
            var response = await new RestManager().ArchitecturalSubmission(new ArchitecturalSubmission
            {
                Community = _community,
                UserId = PropertiesManager.GetValue<long>("UserId").ToString(),
                DaytimePhone = DayTimePhoneNumber,
                EmailAddress = EmailAddress,
                RequestType = RequestType,
                MaterialsToBeUsed = MaterialsToBeUsed,
                Attachments = ToAttachments(Files),
                SampleToBeSentIn = IsSampleToBeSentIn,
                ColorsToBeUsed = ColorsToBeUsed,
                ColorFiles = ToAttachments(ColorFiles),
                PlotPlans = ToAttachments(PlotPlans),
                ViewFence = IsViewFence,
                AdditionalNotes = AdditionalNotes
            });
            IsBusy = false;
            // Commands come back before the result alert, so the form is usable again once the
            // alert closes.
            CanExecuteCommands(true);
            if (response.IsSuccessStatusCode)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, Resource.ArchitecturalRequestSubmitted, Resource.OK);
                // The callback runs after the success alert closes and before navigating back.
                _submitted?.Invoke();
                await NavigationManager.NavigateBack();
            }
            else
                await AlertMessageHelper.ShowAlert(string.Empty, "An error occurred while sending the request. Please try again later.", Resource.OK);
        }
    }

    bool ModelIsValid()
    {
        // RequestType is rejected when it is whitespace only, while phone and email are rejected
        // only when empty. Leaving the confirmation unchecked gives the same "all fields required"
        // alert.
        if (string.IsNullOrEmpty(DayTimePhoneNumber) || string.IsNullOrEmpty(EmailAddress) || string.IsNullOrWhiteSpace(RequestType) || !IsConfirmed)
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.AllFieldsAreRequired, Resource.OK);
            return false;
        }
        // The phone must be exactly 12 characters; "555-123-4567" passes and "5551234567" does
        // not.
        if (DayTimePhoneNumber.Length != 12)
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.IncorrectPhoneNumber, Resource.OK);
            return false;
        }
        if (!EmailValidation.IsValid(EmailAddress))
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.IncorrectEmailAddress, Resource.OK);
            return false;
        }
        return true;
    }

    void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        // The open and remove commands are not in this list, so their CanExecute is not re-queried
        // when the flag changes.
        foreach (var command in new[] { FileAddToListCommand, PickPhotoToListCommand, TakePhotoToListCommand, CancelCommand, SubmitCommand, ShowMenuCommand, BackCommand })
            ((Command)command).ChangeCanExecute();
    }
}

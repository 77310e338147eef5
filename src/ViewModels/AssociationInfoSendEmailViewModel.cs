/*
 * Builds a message to the community's manager from the typed text, the resident's stored first
 * name, last name and e-mail, and the community's resident key, then sends it through
 * RestManager.SendEmailToManager. SendEmailCommand runs SendEmail only while _canExecuteCommands,
 * inherited from BaseViewModel, is true. On success the text is cleared and, once the alert's OK
 * is tapped, the page goes back.
 */
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// A message to the community's manager, sent by the server with the resident's details and
/// stored e-mail as the reply address.
/// </summary>
public class AssociationInfoSendEmailViewModel : BaseViewModel
{
    /// <summary>
    /// The recipient passed in by the opener, which is the contact item's Data in
    /// AssociationInfoViewModel; it goes into Email.Address unchanged.
    /// </summary>
    private readonly string _address;
    private readonly Community _community;
    private string _message;

    public AssociationInfoSendEmailViewModel(string address, Community community)
    {
        _address = address;
        _community = community;
        SendEmailCommand = new Command(SendEmail, () => _canExecuteCommands);
    }

    public ICommand SendEmailCommand { get; protected set; }

    public bool BackButtonIsVisible => true;

    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    private async void SendEmail()
    {
        if (!Conn)
            return;

        // Whitespace-only text counts as empty: "   " shows the fill-up alert and nothing is sent.
        if (string.IsNullOrWhiteSpace(Message))
        {
            await AlertMessageHelper.ShowAlert(string.Empty, Resource.FillUpForm, Resource.OK);
            return;
        }

        IsBusy = true;
        var email = new Models.Email
        {
            Address = _address,
            Subject = $"Message from {PropertiesManager.GetValue<string>("FirstName")} {PropertiesManager.GetValue<string>("LastName")}, account # {_community.ResidentKey}",
            Body = Message + Environment.NewLine + Environment.NewLine + $"{_community.Name}, account # {_community.ResidentKey}",
            ReplyTo = PropertiesManager.GetValue<string>("Email")
        };

        // Stays null when the call throws, so a network failure gets the same not-sent alert as a
        // non-success status.
        HttpResponseMessage response = null;
        try
        {
            response = await new RestManager().SendEmailToManager(_community, email);
        }
        catch
        {
        }
        IsBusy = false;

        if (response?.IsSuccessStatusCode == true)
        {
            Message = string.Empty;
            await AlertMessageHelper.ShowAlertWithAction(string.Empty, Resource.AssociationInfoEmailSent, Resource.OK, () => NavigationManager.NavigateBack());
        }
        else
            await AlertMessageHelper.ShowAlert(string.Empty, Resource.AssociationInfoEmailNotSent, Resource.OK);
    }
}

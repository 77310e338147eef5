/*
 * Lets a resident choose between paper and email statements for one community and saves that
 * choice to the owner contact record. Selecting a community saves it and runs a feature check. If
 * the feature is active, LoadData reads a '^'-separated record with the contact id, email and
 * email flag, then keeps a snapshot of the server's owner contact. SaveStatementChoice sends the
 * new choice and reloads the stored contact. It then compares the old snapshot with the new one,
 * and when something changed it posts a resident note and a notification. Finally it shows the
 * result and goes to the landing page. The refid and ownerContact fields carry state from LoadData
 * to the save, and the clicked field blocks a second save while one is running.
 */
using PelraNor.Behaviours;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using static PelraNor.Helpers.ResidentDirectoryProfileHelper;

namespace PelraNor.ViewModels;
public class eStatementsViewModel : BaseViewModel
{

    /// <summary>
    /// Filled only by MakeText; a save builds its note separately through CreateOwnerNote.
    /// </summary>
    private readonly OwnerContactOwnerNote ownerNote = new OwnerContactOwnerNote();
    private ObservableCollection<Community>? _communities;
    private Community? _community;
    private string? _currentEmail;
    public eStatementsViewModel()
    {
        SaveCommand = new Command(SaveStatementChoice, () => _canExecuteCommands);
        CanExecuteCommands(false);
        myList = new Dictionary<int, string>() { };
        // -1 means no choice is known yet. SaveStatementChoice refuses to save while it stays -1.
        SelectedIndex = -1;
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);

        // Falls back to the first community when the stored one is absent; an empty list throws
        // here. The assignment starts the feature check and the data load.
        SelectedCommunity = Communities.FirstOrDefault(x=>x.Id==PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }   

    public ICommand SaveCommand { get; protected set; }

    public string Community => SelectedCommunity.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public ObservableCollection<Community>? Communities
    {
        get => _communities;
        set
        {
            if (_communities == value) return;
            _communities = value;
            OnPropertyChanged("Communities");
        }
    }

    public Community SelectedCommunity
    {
        get => _community;
        set
        {
            // Null and repeated values are ignored. Errors from saving the community and its role
            // are swallowed, so the feature check still runs.
            if (_community == value || value == null)
                return;
            _community = value;
            OnPropertyChanged("SelectedCommunity");
            OnPropertyChanged("Community");
            try
            {

                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
            } catch { }
            CheckCommunityFeature();

        }
    }

    public string? CurrentEmail
    {
        get => _currentEmail;
        set
        {
            if (_currentEmail != value)
            {
                _currentEmail = value;
                OnPropertyChanged("CurrentEmail");
            }
        }
    }

    /// <summary>
    /// Picker options keyed by index: 0 is paper and 1 is email, the same values SelectedIndex and
    /// SaveStatementChoice use.
    /// </summary>
    Dictionary<int, string> myList;
    public Dictionary<int, string> MyList
    {
        get { return myList; }
        set
        {
            myList = value;
            OnPropertyChanged("MyList");
        }
    }

    int selectedIndex;
    /// <summary>
    /// Setting the current value again raises no notification.
    /// </summary>
    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            try
            {
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }

            catch { }
        }
    }

    /// <summary>
    /// When the statements feature is inactive, nothing loads and nothing navigates. The list stays
    /// empty, the index stays -1, and saving is refused.
    /// </summary>
    private async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
        CanExecuteCommands(true);
        IsBusy = false;
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.CommunityeStatementsMenuFeature))
        {
            Load();
        }
    }
    private async void Load()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await LoadData();
        IsBusy = false;
        CanExecuteCommands(true);
    }
    /// <summary>
    /// Resets the backing field directly, so the reset itself is not announced. For a response of
    /// "C7^^False", refid becomes "C7". The stored email is kept because the second part is empty,
    /// and SelectedIndex becomes 0. Fewer than three parts, or a flag that Boolean.Parse rejects,
    /// throws into the empty catch and leaves the fields partly set.
    /// </summary>
    private async Task LoadData()
    {
        var lst = new Dictionary<int, string>();
        selectedIndex = -1;
        // Another community's contact id is not kept: a save needs this community's own.
        refid = string.Empty;
        lst.Add(0, "Paper statement \n(Send my statement for this account via mail)");
        lst.Add(1, "Electronic statement \n(Send my statement for this account via email)");
        MyList = lst;
        // The stored email is the default until the server returns a non-empty one.
        CurrentEmail = PropertiesManager.GetValue<string>("Email");
        try
        {
            var response = await new RestManager().GetIdForeStatements(SelectedCommunity.ResidentKey.ToString());
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var res = response.Content.ReadAsStringAsync().Result.Split('^');
                refid = res[0];
                if (!string.IsNullOrEmpty(res[1]))
                    CurrentEmail = res[1];
                bool sendEmail = Boolean.Parse(res[2]);
                if (sendEmail)
                {
                    SelectedIndex = 1;
                }
                else
                {
                    SelectedIndex = 0;
                }
                // This snapshot is replaced by the server's own record just below.
                // SaveStatementChoice later uses it as the previous state.
                ownerContact = new OwnerContact() { ContactID = refid, ReferenceID = SelectedCommunity.ResidentKey.ToString(), Email = CurrentEmail };
                if (SelectedIndex == 0)
                    ownerContact.SendMail = "No";
                else ownerContact.SendMail = "Yes";

                var ownerContactXml = ownerContact.Serialize();
                string _partnerKey = "2";
                bool isProduct = true;
                string _vendorID = Constants.productionVendor;
                string _vendorPassword = Constants.productionPassword;
                if (Constants.RestUrl.Contains("test"))
                {
                    isProduct = false;
                    _vendorID = Constants.testVendor;
                    _vendorPassword = Constants.testPassword;
                }
                // _community is the same object as SelectedCommunity, because the setter assigns
                // it before the load starts.
                var responses = await new RestManager().GetOwnerContacts(_community.ResidentKey);
                if (responses.StatusCode == HttpStatusCode.OK)
                {
                    var content = responses.Content.ReadAsStringAsync().Result;
                    var ownerContacts = JsonConvert.DeserializeObject<List<OwnerContact>>(content);
                    // Keeps the snapshot when no returned contact has the same ContactID.
                    ownerContact = ownerContacts.FirstOrDefault(b => b.ContactID == ownerContact.ContactID) ?? ownerContact;
                }
            }
            else
            {
                // A non-OK reply leaves refid empty, so a later save stops with the no-data alert.
                SelectedIndex = -1;
            }
        }
        catch { }
    }
    /// <summary>
    /// The state before and after the last save; both feed the Previous and New preferences that
    /// the note compares.
    /// </summary>
    public OwnerContact oldownerContact;
    public OwnerContact newownerContact;

    private readonly UpdatedPreferences updatedPreferences = new UpdatedPreferences();
    /// <summary>
    /// Latest known contact state; LoadData sets it, and each save replaces it with the contact it
    /// sends.
    /// </summary>
    public OwnerContact ownerContact;
    /// <summary>
    /// The contact id for the current community; while it is empty, SaveStatementChoice refuses to
    /// send anything.
    /// </summary>
    string refid=string.Empty;
    /// <summary>
    /// Set for the whole save, across its awaits, so a second tap returns at once instead of
    /// starting another update.
    /// </summary>
    bool clicked = false;
    /// <summary>
    /// Works only when connected. An empty or invalid email, or no choice made, shows an alert and
    /// sends nothing. Otherwise the method sends the new contact, records the change and navigates
    /// away. The clicked flag is cleared on every path that reaches the end or returns early.
    /// </summary>
    private async void SaveStatementChoice()
    {
        if (Conn)
        {
            if (clicked)
                return;
            clicked = true;
            
            if (string.IsNullOrEmpty(CurrentEmail) || !EmailValidation.IsValid(CurrentEmail) || selectedIndex==-1)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, Resource.RequiredFieldsAreNotFilled, Resource.OK);
            }
            else
            {
                CanExecuteCommands(false);
                IsBusy = true;
                if (string.IsNullOrEmpty(refid))
                {
                    await AlertMessageHelper.ShowAlert(string.Empty, Resource.NoDataForUser, Resource.OK);
                    CanExecuteCommands(true);
                    clicked = false;
                    IsBusy = false;
                    return;
                }

                // The old state is the snapshot from LoadData or from the previous save. The new
                // contact carries only the id, the reference, the email and the chosen SendMail
                // value.
                oldownerContact = ownerContact;
                ownerContact = new OwnerContact() { ContactID = refid, ReferenceID = SelectedCommunity.ResidentKey.ToString(), Email = CurrentEmail };
                if (SelectedIndex == 0)
                    ownerContact.SendMail = "No";
                else ownerContact.SendMail = "Yes";
                var ownerContactXml = ownerContact.Serialize();
                string _partnerKey = "2";
                bool isProduct = true;
                string _vendorID = Constants.productionVendor;
                string _vendorPassword = Constants.productionPassword;
                if (Constants.RestUrl.Contains("test"))
                {
                    isProduct = false;
                    _vendorID = Constants.testVendor;
                    _vendorPassword = Constants.testPassword;
                }
                // Only the serialized contact is sent with this update call.
                var response = await new RestManager().UpdateOwnerContact(ownerContactXml);
                bool res = response.IsSuccessStatusCode;
                if (res)
                {
                    // Starts as the contact just sent and is replaced by the server's stored
                    // record when the reload succeeds and finds the same ContactID.
                    newownerContact = ownerContact;
                    var responses = await new RestManager().GetOwnerContacts(_community.ResidentKey);
                    if (responses.StatusCode == HttpStatusCode.OK)
                    {
                        var content = responses.Content.ReadAsStringAsync().Result;
                        var ownerContacts = JsonConvert.DeserializeObject<List<OwnerContact>>(content);
                        newownerContact = ownerContacts.FirstOrDefault(b => b.ContactID == ownerContact.ContactID) ?? ownerContact;
                    }

                    // Fresh Previous and New objects on each save, so values from an earlier save
                    // do not carry over.
                    updatedPreferences.Previous=new ResidentPreferences();
                    updatedPreferences.New = new ResidentPreferences();

                    // ReferenceID comes from ResidentKey, so Int64.Parse expects a numeric key.
                    updatedPreferences.Previous.ResidentKey = Int64.Parse(oldownerContact.ReferenceID);
                    updatedPreferences.New.ResidentKey = Int64.Parse(newownerContact.ReferenceID);

                    updatedPreferences.New.EmailAddress = newownerContact.Email;
                    updatedPreferences.Previous.EmailAddress = oldownerContact.Email;
                    
                    updatedPreferences.New.StatementViaEmail = newownerContact.SendMail;
                    updatedPreferences.Previous.StatementViaEmail = oldownerContact.SendMail;
                    
                    updatedPreferences.New.FirstName = newownerContact.FirstName;
                    updatedPreferences.New.LastName = newownerContact.LastName;
                    updatedPreferences.Previous.FirstName = oldownerContact.FirstName;
                    updatedPreferences.Previous.LastName = oldownerContact.LastName;
                    var strStatus = string.Empty;
                    var note = CreateOwnerNote(updatedPreferences);
                    // The note is created first and the notification is sent after it, only when
                    // something changed; a failure in either is not reported to the user.
                    if (!string.IsNullOrEmpty(note.Type))
                    {
                        await new RestManager().CreateResidentNote(note.Serialize());
                        await new RestManager().SendEstatementsNotification(updatedPreferences);
                    }

                }
                IsBusy = false;
                CanExecuteCommands(true);
                // The success message follows the choice just saved. Either alert is followed by
                // navigation to the landing page.
                if (res)
                    await AlertMessageHelper.ShowAlert(string.Empty, (SelectedIndex==0)?Resource.eStatetementsPaper : Resource.eStatementsEmail, Resource.OK);
                else await AlertMessageHelper.ShowAlert(string.Empty, Resource.eStatementsUpdatedError, Resource.OK);
                clicked = false;
                ToMainPage();
            }
            clicked = false;
        }
    }

    /// <summary>
    /// Compares email first, then SendMail. If only SendMail went from "No" to "Yes", Type becomes
    /// "Property: Email Only" with the memo "'Email Only' from 'No' to 'Yes'". If both changed,
    /// Type becomes "Property: Email, Email Only" and the memo joins both parts with "and". When
    /// neither changed, Type is left as constructed, and the caller skips sending when it is null
    /// or empty.
    /// </summary>
    OwnerContactOwnerNote CreateOwnerNote(UpdatedPreferences updatedPreferences)
    {
        OwnerContactOwnerNote note = new OwnerContactOwnerNote();
        // FindSystemTimeZoneById throws TimeZoneNotFoundException when the platform has no zone
        // with this id. The result fills the note, create and completed times, all in the
        // "yyyy-MM-dd HH:mm:ss" format.
        var mountainTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("US/Mountain")).AddHours(-1);
        var Mountain_TimeZone = TimeZoneInfo.GetSystemTimeZones().Where(x=>x.Id.Contains("Mountain")).ToList();
        note.OwnerNoteID = "0";
        note.ReferenceID = updatedPreferences.Previous.ResidentKey.ToString();
        note.Category1 = "All Access";
        note.NoteDate = mountainTime.ToString("yyyy-MM-dd HH:mm:ss");
        note.CreateDate = mountainTime.ToString("yyyy-MM-dd HH:mm:ss");
        note.OpenEmployeeID = "1";
        note.Completed = mountainTime.ToString("yyyy-MM-dd HH:mm:ss");
        note.CloseEmployeeID = "1";
        if (updatedPreferences.New.EmailAddress != updatedPreferences.Previous.EmailAddress)
        {
            note.Type = "Property: Email";
            note.Memo = $"'Email' from '{updatedPreferences.Previous.EmailAddress}' to '{updatedPreferences.New.EmailAddress}'";

        }
        if (updatedPreferences.New.StatementViaEmail != updatedPreferences.Previous.StatementViaEmail)
        {
            if (string.IsNullOrEmpty(note.Type))
            {
                note.Type = "Property: Email Only";
                note.Memo = $"'Email Only' from '{updatedPreferences.Previous.StatementViaEmail}' to '{updatedPreferences.New.StatementViaEmail}'";
            }
            else
            {
                note.Type += $", Email Only";
                note.Memo += $" and 'Email Only' from '{updatedPreferences.Previous.StatementViaEmail}' to '{updatedPreferences.New.StatementViaEmail}'";
            }
        }

        if (!string.IsNullOrEmpty(note.Type))
        {
            // The name in the memo comes from the previous contact record, not the new one.
            note.Memo = $"Estatement: {updatedPreferences.Previous.FirstName} {updatedPreferences.Previous.LastName} changed {note.Memo} via GALVARA All Access/Estatements.";
        }
        return note;
    }

    /// <summary>
    /// Raises ChangeCanExecute on the save command and the base class's menu command.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)SaveCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
    }

    /// <summary>
    /// Builds the same type and memo text as CreateOwnerNote, but into the ownerNote field. It
    /// expects updatedPreferences to hold Previous and New, which a successful save fills. Because
    /// ownerNote is never reset, a later call finds Type already set and appends to it.
    /// </summary>
    public void MakeText()
    {

        if (updatedPreferences.New.EmailAddress != updatedPreferences.Previous.EmailAddress)
        {
            ownerNote.Type = "Property: Email";
            ownerNote.Memo = $"'Email' from '{updatedPreferences.Previous.EmailAddress}' to '{updatedPreferences.New.EmailAddress}'";

        }
        if (updatedPreferences.New.StatementViaEmail != updatedPreferences.Previous.StatementViaEmail)
        {
            if (string.IsNullOrEmpty(ownerNote.Type))
            {
                ownerNote.Type = "Property: Email Only";
                ownerNote.Memo = $"'Email Only' from '{updatedPreferences.Previous.StatementViaEmail}' to '{updatedPreferences.New.StatementViaEmail}'";
            }
            else
            {
                ownerNote.Type += $", Email Only";
                ownerNote.Memo += $" and 'Email Only' from '{updatedPreferences.Previous.StatementViaEmail}' to '{updatedPreferences.New.StatementViaEmail}'";
            }
        }

        if (!string.IsNullOrEmpty(ownerNote.Type))
            ownerNote.Memo = $"Estatement: {updatedPreferences.Previous.FirstName} {updatedPreferences.Previous.LastName} changed {ownerNote.Memo} via GALVARA All Access/Estatements.";

    }

    /// <summary>
    /// Does nothing when offline; otherwise it pushes a new landing page.
    /// </summary>
    public void ToMainPage()
    {
        if (Conn)
        {
            CanExecuteCommands(false);
            NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
            CanExecuteCommands(true);
        }
        
    }
}

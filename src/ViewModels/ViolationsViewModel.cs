/*
 * Shows the open compliance steps for the signed-in resident in one community. Picking a community
 * through SelectedCommunity makes it the app-wide current community and refreshes its feature
 * flags. Only if the compliance feature is on does it then fetch the steps into Steps. Commands
 * stay off until the feature check ends, and an attachment opens from the base64 data already held
 * in its step.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// Open Compliance: the steps of the resident's open compliance items (date, fine, note, location
/// and the attached image, which opens outside the app).
/// </summary>
public class ViolationsViewModel : BaseViewModel
{
    public ViolationsViewModel()
    {
        OpenAttachmentCommand = new Command<ComplianceSequenceInfo>(OpenAttachment, _ => _canExecuteCommands);
        // Commands start off; the SelectedCommunity assignment below starts the feature check that
        // turns them back on.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Starts from the app's current community, or else the first one in the list.
        SelectedCommunity = Communities.FirstOrDefault(x =>
            x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public ICommand OpenAttachmentCommand { get; protected set; }

    ObservableCollection<Community> _communities;
    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    Community _selectedCommunity;
    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // When offline, or when the value is null or unchanged, the assignment is ignored, so
            // nothing is stored or loaded.
            if (Conn && value != null && _selectedCommunity != value)
            {
                _selectedCommunity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Community));
                // The community is stored app-wide together with its role, so other screens follow
                // this choice.
                PropertiesManager.SetValue(nameof(Community), value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckCommunityFeature();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    List<ComplianceSequenceInfo> _steps;
    public List<ComplianceSequenceInfo> Steps
    {
        get => _steps;
        set => SetProperty(ref _steps, value);
    }

    async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
        IsBusy = false;
        CanExecuteCommands(true);
        // Steps are fetched only when the compliance feature is active for this community.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.ComplianceMenuFeature))
            await LoadData();
    }

    async Task LoadData()
    {
        IsBusy = true;
        var response = await new RestManager().GetOpenCompliance(SelectedCommunity.ResidentKey);
        IsBusy = false;
        // On failure, Steps keeps its previous content and an alert is shown.
        if (response.StatusCode == HttpStatusCode.OK)
            Steps = JsonConvert.DeserializeObject<List<ComplianceSequenceInfo>>(await response.Content.ReadAsStringAsync());
        else
            await AlertMessageHelper.ShowAlert(string.Empty, Resource.NoDataForUser, Resource.OK);
    }

    async void OpenAttachment(ComplianceSequenceInfo step)
    {
        // Image data is preferred; the attached file data is used only when there is no image.
        var data = step?.ImageBase64 ?? step?.AttechedFileBase64;
        if (string.IsNullOrEmpty(step?.FileName) || string.IsNullOrEmpty(data))
            return;
        await FileManagerHelper.SaveAndOpen(step.FileName, Convert.FromBase64String(data));
    }

    void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)OpenAttachmentCommand).ChangeCanExecute();
    }
}

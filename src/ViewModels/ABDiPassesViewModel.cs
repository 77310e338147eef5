/*
 * Refreshes the stored community's features and, if the guest pass feature is active, sets
 * PassesUrl to that feature's endpoint, or to about:blank with IsNoDataForCommunity set when the
 * endpoint is empty. DownloadPassImage fetches a pass image by its download token and exposes it
 * through PassImageSource. Showing that image also switches NavigationManager to custom back
 * handling.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The guest pass portal of the stored community, at its feature's Endpoint. A pass the portal
/// links to is shown full screen; while it shows, the back key closes it.
/// </summary>
public class ABDiPassesViewModel : BaseViewModel
{
    private readonly Community _community;
    private string _passesUrl;
    private bool _isNoDataForCommunity;
    private bool _isPassImageVisible;
    private ImageSource _passImageSource;

    public ABDiPassesViewModel()
    {
        _community = PropertiesManager.GetValue<Community>("Community");
        CheckFeatureAvailable();
    }

    public string PassesUrl
    {
        get => _passesUrl;
        set => SetProperty(ref _passesUrl, value);
    }

    public bool IsNoDataForCommunity
    {
        get => _isNoDataForCommunity;
        set => SetProperty(ref _isNoDataForCommunity, value);
    }

    public bool IsPassImageVisible
    {
        get => _isPassImageVisible;
        set
        {
            // Keeps HasCustomBackLogic equal to the image's visibility, so back-key handling
            // follows whether a pass is on screen.
            NavigationManager.HasCustomBackLogic = value;
            SetProperty(ref _isPassImageVisible, value);
        }
    }

    public ImageSource PassImageSource
    {
        get => _passImageSource;
        set => SetProperty(ref _passImageSource, value);
    }

    /// <summary>
    /// This is async void and is started from the constructor, so the view model exists before the
    /// features finish loading. When the feature is inactive, neither PassesUrl nor
    /// IsNoDataForCommunity is set.
    /// </summary>
    private async void CheckFeatureAvailable()
    {
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_community);
        IsBusy = false;

        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.CommunityGuestPassesABDiMenuFeature))
        {
            var endpoint = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.CommunityGuestPassesABDiMenuFeature)?.Endpoint;
            // A missing feature and an empty endpoint both count as no data.
            IsNoDataForCommunity = string.IsNullOrEmpty(endpoint);
            PassesUrl = IsNoDataForCommunity ? "about:blank" : endpoint;
        }
    }

    public async void DownloadPassImage(string passDownloadToken, string walletLink)
    {
        // Offline, nothing is requested and nothing changes.
        if (!Conn)
            return;

        IsBusy = true;
        var response = await new RestManager().GetABDiPassImage(_community, passDownloadToken);
        IsBusy = false;

        if (response.IsSuccessStatusCode)
        {
            var image = await response.Content.ReadAsByteArrayAsync();
            // The bytes are read once, and the factory wraps them in a new MemoryStream each time
            // the source is read.
            PassImageSource = ImageSource.FromStream(() => new MemoryStream(image));
            IsPassImageVisible = true;
        }
        else
        {
            await AlertMessageHelper.ShowAlert("", "The pass could not be loaded. Please try again later.", Resource.OK);
        }
    }
}

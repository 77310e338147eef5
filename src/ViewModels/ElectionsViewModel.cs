/*
 * Loads the stored community's elections page into a web view: the constructor refreshes that
 * community's features, and only when the Election menu feature is active does HtmlSource move
 * from about:blank to that feature's endpoint.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The stored community's elections page (the Election feature's endpoint) in a web view.
/// </summary>
public class ElectionsViewModel : BaseViewModel
{
    private string _htmlSource = "about:blank";

    public ElectionsViewModel()
    {
        LoadElections();
    }

    public bool BackButtonIsVisible => true;

    public string HtmlSource
    {
        get => _htmlSource;
        set => SetProperty(ref _htmlSource, value);
    }

    private async void LoadElections()
    {
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(PropertiesManager.GetValue<Community>("Community"));

        // If the feature is off, HtmlSource keeps about:blank and the view stays empty.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.ElectionMenuFeature))
            HtmlSource = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.ElectionMenuFeature).Endpoint;

        IsBusy = false;
    }
}

using PelraNor.Helpers;
using PelraNor.Resources;
using PelraNor.ViewModels;
using PelraNor.Views;

namespace PelraNor;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        Resources.MergedDictionaries.Add(RequestedTheme == AppTheme.Dark ? new DarkTheme() : new LightTheme());

        MainPage = new NavigationPage(new StartPage(new UserViewModel()));
    }

    protected override void OnResume()
    {
        CommunityFeaturesHelper.FeaturesData.SendAppResumed();
    }
}

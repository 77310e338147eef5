/*
 * Builds the app and registers the pay page and its view model as transient, so each resolve
 * creates a new instance.
 */
namespace PelraNor;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddTransient<Views.PayPage>();
        builder.Services.AddTransient<ViewModels.PayPageViewModel>();
        return builder.Build();
    }
}

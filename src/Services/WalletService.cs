/*
 * Opens a pass URL with an Android view intent started from the application context, so whichever
 * app handles that link receives it.
 */
using Android.App;
using Android.Content;
using Android.Net;

namespace PelraNor.Services;

public class WalletService
{
    public static void AddPassToGPay(string url)
    {
        Context context = Android.App.Application.Context;
        Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
        // Starting an activity from a non-Activity context needs the NewTask flag.
        intent.AddFlags(ActivityFlags.NewTask);
        context.StartActivity(intent);
    }
}

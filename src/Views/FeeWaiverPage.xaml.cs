/*
 * Handles the Completed events of the fee waiver form's entries, moving keyboard focus along a
 * fixed chain: amount, daytime phone, email, then reason. Each move is posted to the main thread
 * after a 250 ms delay. The amount handler also rewrites the entered text into a two-decimal form
 * using the current culture's decimal separator.
 */
using System.Threading.Tasks;
using PelraNor.Behaviours;
using PelraNor.Controls;
using PelraNor.Helpers;
using CommunityToolkit.Maui.Behaviors;
using PelraNor.ViewModels;
using PelraNor.Models;

using System.Globalization;

namespace PelraNor.Views;

public partial class FeeWaiverPage : ContentPage
{
    public FeeWaiverPage()
    {
        InitializeComponent();
    }

    private void AmountEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            // Because of this delay, the next field gets focus only after the amount formatting
            // below has run.
            await Task.Delay(250);
            DayTimePhoneNumberEntry.Focus();
        });

        var entry = (Microsoft.Maui.Controls.Entry)sender;
        string entryValue = entry.Text;

        if (!string.IsNullOrEmpty(entryValue))
        {
            // A separator right after the dollar sign gets a leading zero, e.g. "$.5" becomes
            // "$0.5".
            entryValue = entryValue.Replace("$" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
                "$0" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            if (entryValue.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                var numberParts = entryValue.Split(Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                // With more than two fraction digits one trailing character is dropped: "12.345"
                // becomes "12.34".
                string resultValue = numberParts[1].Length > 2 ? entryValue.Remove(entryValue.Length - 1) : entryValue;

                // Pads the fraction to two digits: "$0.5" becomes "$0.50", and "7." becomes
                // "7.00".
                if (numberParts[1].Length == 0)
                {
                    resultValue += "00";
                }
                if (numberParts[1].Length == 1)
                {
                    resultValue += "0";
                }
                entry.Text = resultValue;
            }
            else if(entryValue.Length > 0)
            {
                // A lone "$" ends as "$0.00"; a whole number such as "12" ends as "12.00".
                if (entryValue == "$")
                {
                    entryValue += "0";
                }
                string resultValue = entryValue;
                resultValue += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "00";
                entry.Text = resultValue;
            }
        }

    }

    private void DayTimePhoneNumberEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            EmailAddressEntry.Focus();
        });
    }

    private void EmailAddressEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            ReasonForRequestEntry.Focus();
        });
    }
}

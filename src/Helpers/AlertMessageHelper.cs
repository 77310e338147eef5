/*
 * Shows modal popups through the shared Mopups popup stack: alerts with one or two buttons and
 * optional callbacks, plus string-input dialogs. Every method pushes a new page with animation
 * enabled. The input dialogs receive a TransferInfoClass instance that the caller also holds.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Mopups.Services;
using PelraNor.Views;

namespace PelraNor.Helpers
{
    public class AlertMessageHelper
    {
        /// <summary>
        /// Instances are handed by reference to the input pages, and IsCancel starts as false.
        /// </summary>
        public class TransferInfoClass
        {
            public string Title { get; set; }
            public string EnteredString { get; set; }
            public bool IsCancel { get; set; } = false;
        }

        /// <summary>
        /// A null or empty buttonText falls back to "OK". The task awaits only the push call, not
        /// the user closing the alert.
        /// </summary>
        public static async Task ShowAlert(string title, string message, string buttonText = "")
        {
            await MopupService.Instance.PushAsync(new AlertMessagePage(message, title, string.IsNullOrEmpty(buttonText) ? "OK" : buttonText), true);
        }

        public static async Task ShowAlertWithFormattedString(string title, FormattedString message, string buttonText = "")
        {
            await MopupService.Instance.PushAsync(new AlertMessagePage(message, title, string.IsNullOrEmpty(buttonText) ? "OK" : buttonText), true);
        }

        /// <summary>
        /// Being async void, this cannot be awaited, and exceptions from the push do not reach the
        /// caller.
        /// </summary>
        public static async void ShowAlertWithoutTask(string title, string message, string buttonText = "")
        {
            await MopupService.Instance.PushAsync(new AlertMessagePage(message, title, string.IsNullOrEmpty(buttonText) ? "OK" : buttonText), true);
        }

        public static async Task ShowAlertWithAction(string title, string message, string buttonText, Action action)
        {
            await MopupService.Instance.PushAsync(new AlertMessagePage(message, title, string.IsNullOrEmpty(buttonText) ? "OK" : buttonText, action), true);
        }

        /// <summary>
        /// Unlike the single-button overload, this applies no "OK" fallback, so both button texts
        /// are passed through exactly as given.
        /// </summary>
        public static async Task ShowAlertWithAction(string title, string message, string buttonAcceptText, string buttonCancelText, Action actionAccept, Action actionCancel)
        {
            await MopupService.Instance.PushAsync(new AlertMessagePage(message, title, buttonAcceptText, buttonCancelText, actionAccept, actionCancel), true);
        }

        public static async Task ShowInputStringDialog(TransferInfoClass bindingObject)
        {
            await MopupService.Instance.PushAsync(new InputStringAlertPage(bindingObject), true);
        }

        public static async Task ShowInputMaskedStringDialog(TransferInfoClass bindingObject)
        {
            await MopupService.Instance.PushAsync(new InputMaskedStringPage(bindingObject), true);
        }

        /// <summary>
        /// Returns true while at least one popup is on the Mopups stack.
        /// </summary>
        public static bool HasActivePopup()
        {
            return MopupService.Instance.PopupStack.Count > 0;
        }

        /// <summary>
        /// Pops every popup without animation. Callers cannot wait for this to finish because it is
        /// async void.
        /// </summary>
        public static async void CloseAllPopups()
        {
            await MopupService.Instance.PopAllAsync(false);
        }
    }
}

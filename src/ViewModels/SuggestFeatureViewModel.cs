/*
 * Sends a feature suggestion typed by the user, with account, name, address, email and device
 * platform details from stored properties added to the text. An empty message only raises a
 * fill-in alert. A thrown exception and a non-success response both leave the text in place and
 * show the not-sent alert. On success the text is cleared, and the landing page opens once the
 * user confirms the success alert.
 */
using PelraNor.Models;
using PelraNor.Views;
using Microsoft.Maui.Controls;
using System;
using System.Windows.Input;

namespace PelraNor.ViewModels
{
    public class SuggestFeatureViewModel : BaseViewModel
    {
        #region Fields

        private string _message;

        #endregion

        #region Constructor

        public SuggestFeatureViewModel()
        {
            SuggestFeatureCommand = new Command(SuggestFeature, () => _canExecuteCommands);
        }

        #endregion

        #region Properties

        public ICommand SuggestFeatureCommand { get; protected set; }

        public string Message
        {
            get => _message;
            set
            {
                // Raises the change on every assignment, so clearing it after a send always
                // refreshes the entry.
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing without a connection. IsBusy is cleared on every path that starts a send
        /// attempt, before any alert is shown.
        /// </summary>
        private async void SuggestFeature()
        {
            if (Conn)
            {
                IsBusy = true;
                
                if (!string.IsNullOrEmpty(Message))
                {
                    var messageToSend = new FeatureSuggest
                    {
                        MessageText = AddUserData(),
                        Community = Data.PropertiesManager.GetValue<Community>("Community"),
                        replyTo = Data.PropertiesManager.GetValue<string>("Email")
                    };

                    // A failed send keeps the message, so it can be sent again.
                    HttpResponseMessage response = null;
                    try
                    {
                        response = await new Data.RestManager().SuggestFeature(messageToSend);
                    }
                    catch
                    {
                    }
                    IsBusy = false;
                    // A null response, left after an exception, and a non-success status both take
                    // this branch.
                    if (response?.IsSuccessStatusCode != true)
                    {
                        await Helpers.AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.AssociationInfoEmailNotSent, Localization.Resource.OK);
                        return;
                    }
                    Message = string.Empty;
                    // Navigation happens only in the alert's action, after the user acknowledges
                    // the message.
                    await Helpers.AlertMessageHelper.ShowAlertWithAction(string.Empty, Localization.Resource.SuggestHasBeenSent, Localization.Resource.OK, () => 
                    {
                        Data.NavigationManager.NavigateTo(new Microsoft.Maui.Controls.NavigationPage(new LandingPage()));
                    });
                }
                else
                {
                    await Helpers.AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.FillUpForm, Localization.Resource.OK);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Builds the final text: the message, a blank line, the account number and name, the
        /// street, city and state, the email, another blank line and the platform. It requires a
        /// stored community, because its ResidentKey is read without a null check.
        /// </summary>
        private string AddUserData()
        {
            string messageToSend;
            // Any platform other than iOS is reported as Android.
            var mobilePlatform = Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS ? "iOS" : "Android";
            var community = Data.PropertiesManager.GetValue<Community>("Community");
            long residentKey = community.ResidentKey;
            messageToSend = Message + System.Environment.NewLine + System.Environment.NewLine +
                            string.Format("Account # {0} ", residentKey) +
                            Data.PropertiesManager.GetValue<string>("FirstName") + " " +
                            Data.PropertiesManager.GetValue<string>("LastName") +
                            System.Environment.NewLine +
                            Data.PropertiesManager.GetValue<string>("StreetAndUnitNumber") + ", " +
                            Data.PropertiesManager.GetValue<string>("City") + ", " +
                            Data.PropertiesManager.GetValue<string>("State") +
                            System.Environment.NewLine +
                            Data.PropertiesManager.GetValue<string>("Email")
                            + System.Environment.NewLine
                            + System.Environment.NewLine
                            + "Platform: " + mobilePlatform;

            return messageToSend;
        }

        #endregion
    }
}

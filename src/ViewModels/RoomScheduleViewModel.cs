/*
 * Shows a web page with the room schedule for the selected community and date. Choosing a
 * community saves it, fetches its features, and, if the room schedule feature is active, stores
 * that feature. Its endpoint plus the date then becomes RoomScheduleUrl, and the page falls back
 * to about:blank with a no-data flag when no usable endpoint is known. Changing the date and
 * resuming the app both rebuild the URL. Back is the only place that stops listening for resume.
 */
using PelraNor.Models;
using PelraNor.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelraNor.ViewModels
{
    public class RoomScheduleViewModel : BaseViewModel
    {
        #region Fields

        private CommunityFeature _currentCommunityFeature;
        private string _roomScheduleUrl = "about:blank";
        private bool _isNoDataForCommunity;
        private ObservableCollection<Community> _communities;
        private Community _selectedCommunity;
        /// <summary>
        /// Starts at today's date, matching MinDate, so the picker cannot begin in the past.
        /// </summary>
        private DateTime _selectedDate = DateTime.Now.Date;

        #endregion

        #region Constructor

        public RoomScheduleViewModel()
        {
            BackCommand = new Command(Back, () => _canExecuteCommands);
            // Commands are disabled before the community is assigned, because that assignment
            // starts the feature check, which enables them again when it finishes.
            CanExecuteCommands(false);
            Communities = new ObservableCollection<Community>(Helpers.CommunityListHelpers.Communities);
            SelectedCommunity = Communities.FirstOrDefault(x => x.Id == Data.PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];

            // This subscription is removed only in Back. Leaving the page another way keeps the
            // handler attached.
            Helpers.CommunityFeaturesHelper.FeaturesData.AppResumed += FeaturesData_AppResumed;
        }

        #endregion

        #region Properties

        public ObservableCollection<Community> Communities
        {
            get => _communities;
            set => SetProperty(ref _communities, value);
        }

        public bool BackButtonIsVisible => true;

        public Community SelectedCommunity
        {
            get => _selectedCommunity;
            set
            {
                if (_selectedCommunity != value)
                {
                    SetProperty(ref _selectedCommunity, value);
                    OnPropertyChanged(nameof(Community));
                    Data.PropertiesManager.SetValue("Community", value);
                    Data.PropertiesManager.SetValue("Role", value.Role);
                    CheckFeatureAvailable();
                }
            }
        }

        public string Community => SelectedCommunity.Name;

        public bool ArrowIsVisible => Communities.Count > 1;

        public bool IsNoDataForCommunity
        {
            get => _isNoDataForCommunity;
            set => SetProperty(ref _isNoDataForCommunity, value);
        }

        public string RoomScheduleUrl
        {
            get => _roomScheduleUrl;
            set => SetProperty(ref _roomScheduleUrl, value);
        }

        public DateTime MinDate => DateTime.Now.Date;

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
                // Rebuilds the URL on every assignment, even when the same date is set again.
                UpdateRoomShedule();
            }
        }

        #endregion

        #region Methods

        private void FeaturesData_AppResumed(object sender, EventArgs e)
        {
            UpdateRoomShedule();
            
            // Raised explicitly after the rebuild, so bindings are notified again on resume.
            OnPropertyChanged(nameof(RoomScheduleUrl));
        }

        public void Back()
        {
            if (Conn)
            {
                CanExecuteCommands(false);
                // Detaches from resume before navigating, so this view model no longer rebuilds
                // the URL once the page is gone.
                Helpers.CommunityFeaturesHelper.FeaturesData.AppResumed -= FeaturesData_AppResumed;
                Data.NavigationManager.NavigateBack();
                CanExecuteCommands(true);
            }
        }

        private async void CheckFeatureAvailable()
        {
            CanExecuteCommands(false);

            IsBusy = true;

            await Helpers.CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);

            // When the feature is inactive, neither the stored feature nor the URL is changed.
            if (Helpers.CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Data.Constants.CommunityRoomScheduleMenuFeature))
            {
                _currentCommunityFeature = Helpers.CommunityFeaturesHelper.FeaturesData.GetFeatureById(Data.Constants.CommunityRoomScheduleMenuFeature);

                UpdateRoomShedule();
            }

            CanExecuteCommands(true);
            IsBusy = false;
        }

        private void UpdateRoomShedule()
        {
            // A URL is built only when a feature is stored, active and has an endpoint. Otherwise
            // it shows blank and flags no data.
            if (_currentCommunityFeature != null && _currentCommunityFeature.IsActive && !string.IsNullOrEmpty(_currentCommunityFeature.Endpoint))
            {
                IsNoDataForCommunity = false;
                // The date is appended as two-digit month, two-digit day and four-digit year with
                // no separators.
                RoomScheduleUrl = _currentCommunityFeature.Endpoint + SelectedDate.ToString("MMddyyyy");
            }
            else
            {
                IsNoDataForCommunity = true;
                RoomScheduleUrl = "about:blank";
            }
        }

        private void CanExecuteCommands(bool value)
        {
            _canExecuteCommands = value;

            ((Command)ShowMenuCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
        }
        #endregion
    }
}

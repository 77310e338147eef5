/*
 * Holds the feature flags of the community the user has selected and turns them into the menu
 * switches the UI reads. A single shared CommunityFeaturesData is reached through
 * CommunityFeaturesHelper.FeaturesData. UpdateFeaturesForCommunity fetches the feature list from
 * the server and raises CommunityFeaturesUpdated. GetMenuFeaturesDictionary then maps numeric
 * feature ids to menu-feature names that match the MenuFeature keys of the quick-access catalog.
 * SendAppResumed repeats the fetch when the app returns to the foreground and refreshes the
 * landing page.
 */
using System;
using PelraNor.Models;
using PureWeen.Maui.FixesAndWorkarounds;
using System.ComponentModel;
using System.Collections.Generic;
using PelraNor.Data;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace PelraNor.Helpers
{
    public class CommunityFeaturesHelper
    {
        private static CommunityFeaturesData _featuresData;

        /// <summary>
        /// Created on first read and then reused, so every caller shares the same current
        /// community, feature list and events.
        /// </summary>
        public static CommunityFeaturesData FeaturesData {
            get
            {
                if (_featuresData == null)
                    _featuresData = new CommunityFeaturesData();

                return _featuresData;
            }
        }
    }

    public class CommunityFeaturesData : INotifyPropertyChanged
    {
        public Community CurrentCommunity { get; set; }

        /// <summary>
        /// Null until a fetch succeeds, and set back to null whenever a fetch returns a non-OK
        /// status or throws.
        /// </summary>
        public List<CommunityFeature> FeaturesList { get; set; }

        /// <summary>
        /// Raised after every fetch attempt, failed ones included, so listeners must allow for
        /// FeaturesList being null.
        /// </summary>
        public event EventHandler CommunityFeaturesUpdated;

        public event PropertyChangedEventHandler PropertyChanged;

        bool _isMenuSwipeEnabled = true;
        /// <summary>
        /// The setter raises PropertyChanged on each assignment, even when the value is unchanged.
        /// </summary>
        public bool IsMenuSwipeEnabled
        {
            get { return _isMenuSwipeEnabled; }
            set
            {
                _isMenuSwipeEnabled = value;
                OnPropertyChanged("IsMenuSwipeEnabled");
            }
        }

        /// <summary>
        /// Catalog of quick-access tiles, grouped by Group. Each MenuFeature must match a key that
        /// GetMenuFeaturesDictionary produces; tiles sharing BoardVueMenuFeature or
        /// SettingsMenuFeature are shown or hidden together. Two guest-pass tiles share a display
        /// name and differ by Tag and feature key.
        /// </summary>
        readonly List<QuickAccessItemData> _allQuickAccessItems = new List<QuickAccessItemData>
        {
            new QuickAccessItemData{ Name = "Amount Due", Tag = "PayAndViewBalance", Icon = ImagesCache.GetImageFromResource("viewandpay.png"), MenuFeature = "PayAndViewBalanceMenuFeature", Group = "Account" },
            new QuickAccessItemData{ Name = "Open Compliance", Tag = "Violations", Icon = ImagesCache.GetImageFromResource("violations.png"), MenuFeature = "ComplianceMenuFeature", Group = "Account"},
            new QuickAccessItemData{ Name = "Architectural Requests", Tag = "ArchitecturalRequests", Icon = ImagesCache.GetImageFromResource("arch.png"), MenuFeature = "ArchitecturalRequestsMenuFeature", Group = "Account" },
            new QuickAccessItemData{ Name = Localization.Resource.eStatements, Tag = "eStatements", Icon = ImagesCache.GetImageFromResource("estatements.png"), MenuFeature = "CommunityeStatementsMenuFeature", Group = "Account" },
            new QuickAccessItemData{ Name = Localization.Resource.Invoices, Tag = "Invoices", Icon = "archive_white.png", MenuFeature = "InvoiceMenuFeature", Group = "Account" },
            new QuickAccessItemData{ Name = Localization.Resource.MembershipCard, Tag = "MembershipCard", Icon = "membershipcard.png", MenuFeature = "CommunityMembershipCardMenuFeature", Group = "Account" },
            
            new QuickAccessItemData{ Name = "Elections", Tag = "Election", Icon = "eVotingcheck.png", MenuFeature = "ElectionMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.ContactsAndLinks, Tag = "ContactsAndLinks", Icon = "contactus.png", MenuFeature = "ContactsAndLinksMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.GuestPasses, Tag = "GuestPasses", Icon = "guestpass.png", MenuFeature = "CommunityGuestPassesMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.GuestPasses, Tag = "GuestPassesABDi", Icon = "guestpass.png", MenuFeature = "CommunityGuestPassesABDiMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.ResidentDirectory, Tag = "ResidentDirectory", Icon = "resident.png", MenuFeature = "ResidentDirectoryMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.TicketsAndFitness, Tag = "TicketsAndFitness", Icon = "ticketsandfitness.png", MenuFeature = "TicketsAndFitnessMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.RoomSchedule, Tag = "RoomSchedule", Icon = "schedule.png", MenuFeature = "CommunityRoomScheduleMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = Localization.Resource.PropertyDocuments, Tag = "PropertyDocuments", Icon = "rulesandregs.png", MenuFeature = "PropertyDocumentsMenuFeature", Group = "Association" },
            new QuickAccessItemData{ Name = "FAQ", Tag = "FAQ", Icon = "FAQ.png", MenuFeature = "CommunityFAQMenuFeature", Group = "Association" },

            new QuickAccessItemData{ Name = Localization.Resource.ComplianceConcern, Tag = "ComplianceConcern", Icon = "crcconcern.png", MenuFeature = "ComplianceConcernMenuFeature", Group = "Forms"  },
            new QuickAccessItemData{ Name = Localization.Resource.MaintenanceRequest, Tag = "MaintenanceRequest", Icon = "maintrequest.png", MenuFeature = "MaintenanceRequestMenuFeature", Group = "Forms" },
            new QuickAccessItemData{ Name = Localization.Resource.ContactInfoChange, Tag = "ChangeofAddress", Icon = "addresschange.png", MenuFeature = "ContactInfoChangeMenuFeature", Group = "Forms" },
            new QuickAccessItemData{ Name = Localization.Resource.FeeWaiver, Tag = "FeeWaiver", Icon = "feewaiver.png", MenuFeature = "FeeWaiverMenuFeature", Group = "Forms" },            
            new QuickAccessItemData{ Name = "Entry Access Request", Tag = "EntryAccessRequest", Icon = "entryaccessicon.png", MenuFeature = "EntryAccessRequestMenuFeature", Group = "Forms" },

            new QuickAccessItemData{ Name =  Localization.Resource.BoardDashbord, Tag = "BoardDashbord", Icon = "dashboard.png", MenuFeature = "BoardVueMenuFeature", Group = "BoardVue" },
            new QuickAccessItemData{ Name =  "Association Documents", Tag = "AssociationDocs", Icon = "financialdocuments.png", MenuFeature = "BoardVueMenuFeature", Group = "BoardVue" },
            new QuickAccessItemData{ Name =  Localization.Resource.BoardDocuments, Tag = "BoardDocuments", Icon = "documents.png", MenuFeature = "BoardVueMenuFeature", Group = "BoardVue" },
            new QuickAccessItemData{ Name =  Localization.Resource.BoardTasks, Tag = "BoardTasks", Icon = "tasks.png", MenuFeature = "BoardVueMenuFeature", Group = "BoardVue" },
            new QuickAccessItemData{ Name =  Localization.Resource.RecordArchive, Tag = "RecordArchive", Icon = "archives.png", MenuFeature = "BoardVueMenuFeature", Group = "BoardVue" },

            new QuickAccessItemData{ Name =  Localization.Resource.Notifications, Tag = "Notifications", Icon = "notifications.png", MenuFeature = "SettingsMenuFeature", Group = "Settings" },
            new QuickAccessItemData{ Name =  Localization.Resource.Security, Tag = "ChangePassword", Icon = "password.png", MenuFeature = "SettingsMenuFeature", Group = "Settings" },
            new QuickAccessItemData{ Name =  Localization.Resource.Feedback, Tag = "Feedback", Icon = "feedback.png", MenuFeature = "SettingsMenuFeature", Group = "Settings" },
            new QuickAccessItemData{ Name =  Localization.Resource.SignOut, Tag = "SignOut", Icon = "signout.png", MenuFeature = "SettingsMenuFeature", Group = "Settings" },
            new QuickAccessItemData{ Name =  "Remove Account", Tag = "RemoveAccount", Icon = "signout.png", MenuFeature = "SettingsMenuFeature", Group = "Settings" }

        };
            
        public List<QuickAccessItemData> AllQuickAccessItems { get { return _allQuickAccessItems; } }

        /// <summary>
        /// Server feature ids are not contiguous (5, 6, 9 and others are absent); features whose id
        /// is not listed here are ignored when the menu dictionary is built.
        /// </summary>
        readonly Dictionary<int, string> _dictFeaturesIdName;

        public CommunityFeaturesData()
        {
            _dictFeaturesIdName = new Dictionary<int, string>
            {
                { 1, "CreateArchitecturalRequestFeature" },
                { 2, "CommunityFAQMenuFeature" },
                { 3, "InvoiceMenuFeature" },
                { 4, "CommunityeStatementsMenuFeature" },
                { 7, "CommunityRoomScheduleMenuFeature" },
                { 8, "CommunityMembershipCardMenuFeature" },
                { 10, "TicketsAndFitnessMenuFeature" },
                { 11, "CommunityGuestPassesMenuFeature" },
                { 12, "PayAndViewBalanceMenuFeature" },
                { 13, "ComplianceMenuFeature" },
                { 14, "ArchitecturalRequestsMenuFeature" },
                { 15, "ContactsAndLinksMenuFeature" },
                { 16, "ResidentDirectoryMenuFeature" },
                { 17, "PropertyDocumentsMenuFeature" },
                { 18, "ComplianceConcern_EmailMenuFeature" },
                { 19, "MaintenanceRequest_EmailMenuFeature" },
                { 20, "ContactInfoChangeMenuFeature" },
                { 21, "FeeWaiverMenuFeature" },
                { 22, "NotificationsMenuFeature" },
                { 23, "ComplianceConcern_SPMenuFeature" },
                { 24, "MaintenanceRequest_SPMenuFeature" },
                { 25, "EntryAccessRequestMenuFeature" },
                { 26, "ElectionMenuFeature" },
                { 27,  "CommunityGuestPassesABDiMenuFeature" },
                { 30, "Etrack_3_0MenuFeature" },
            };
        }

        /// <summary>
        /// Refetches only when the community id changes or isForceUpdate is set. A null
        /// selectedCommunity clears CurrentCommunity and returns without fetching or raising the
        /// event. Otherwise the id is saved as the user's last community before the request.
        /// </summary>
        public async Task UpdateFeaturesForCommunity(Community selectedCommunity, bool isForceUpdate = false)
        {
            if ((CurrentCommunity == null || CurrentCommunity.Id != selectedCommunity?.Id) || isForceUpdate)
            {
                CurrentCommunity = selectedCommunity;

                if (CurrentCommunity == null) return;

                Settings.LastCommunityIdForUser = CurrentCommunity.CommunityId;

                HttpResponseMessage response = null;

                try
                {
                    response = await new RestManager().GetAllCommunityFeatures(CurrentCommunity);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        FeaturesList = JsonConvert.DeserializeObject<List<CommunityFeature>>(content);
                    }
                    else
                    {
                        FeaturesList = null;
                    }

                }
                catch
                {
                    FeaturesList = null;
                }

                // Invoked with null event args whatever the outcome of the request.
                CommunityFeaturesUpdated?.Invoke(this, null);
                
            }
        }

        /// <summary>
        /// The long id is cast to int for the comparison; the first matching entry wins, and the
        /// result is null when the list has not been loaded.
        /// </summary>
        public CommunityFeature GetFeatureById(long featureId)
        {
            if (FeaturesList != null)
                return FeaturesList.FirstOrDefault(it => it.FeatureId == (int)featureId);
            else
                return null;
        }

        /// <summary>
        /// Side effect on failure: a missing or inactive feature clears the navigation stack and
        /// opens a fresh LandingPage before false is returned, so callers need not navigate away
        /// themselves.
        /// </summary>
        public bool CheckIsCommunityFeatureActive(long communityFeature)
        {
            var feature = GetFeatureById(communityFeature);

            if (feature == null || !feature.IsActive)
            {
                // Go to Main menu if feature is not active for Community
                NavigationManager.ClearNavigationStack();
                NavigationManager.NavigateTo(new Microsoft.Maui.Controls.NavigationPage(new Views.LandingPage()));
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Every mapped name starts as false, then each server entry with a known id overrides its
        /// flag; if the list holds an id twice, the later entry wins. The four combined keys are
        /// added only when FeaturesList is loaded, so they are absent otherwise.
        /// </summary>
        public Dictionary<string, bool> GetMenuFeaturesDictionary()
        {
            var result = new Dictionary<string, bool>();

            foreach (var item in _dictFeaturesIdName)
            {
                result.Add(item.Value, false);
            }

            if (FeaturesList != null)
            {
                foreach (var item in FeaturesList)
                {
                    if (_dictFeaturesIdName.ContainsKey(item.FeatureId))
                        result[_dictFeaturesIdName[item.FeatureId]] = item.IsActive;
                }

                // The ContainsKey guards give false when a constant's id is not in the map,
                // instead of throwing.
                var compConcEmailFeature = _dictFeaturesIdName.ContainsKey((int)Constants.ComplianceConcern_EmailMenuFeature) ? result[_dictFeaturesIdName[(int)Constants.ComplianceConcern_EmailMenuFeature]] : false;
                var maiReqEmailFeature = _dictFeaturesIdName.ContainsKey((int)Constants.MaintenanceRequest_EmailMenuFeature) ? result[_dictFeaturesIdName[(int)Constants.MaintenanceRequest_EmailMenuFeature]] : false;
                var compConcSPFeature = _dictFeaturesIdName.ContainsKey((int)Constants.ComplianceConcern_SPMenuFeature) ? result[_dictFeaturesIdName[(int)Constants.ComplianceConcern_SPMenuFeature]] : false;
                var maiReqSPFeature = _dictFeaturesIdName.ContainsKey((int)Constants.MaintenanceRequest_SPMenuFeature) ? result[_dictFeaturesIdName[(int)Constants.MaintenanceRequest_SPMenuFeature]] : false;
               
                // Either delivery route enables the menu entry: for example, feature 18 inactive
                // and feature 23 active gives ComplianceConcernMenuFeature true.
                result.Add("ComplianceConcernMenuFeature", compConcEmailFeature || compConcSPFeature); 
                result.Add("MaintenanceRequestMenuFeature", maiReqEmailFeature || maiReqSPFeature);
                // BoardVue entries depend on the stored user role equalling BoardMember, not on
                // any server feature.
                result.Add("BoardVueMenuFeature", Convert.ToInt32(PropertiesManager.GetValue<object>("Role")) == Convert.ToInt32(Enums.Roles.BoardMember));
                result.Add("SettingsMenuFeature", true);
            }
                
            return result;
        }

        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public event EventHandler AppResumed;
        /// <summary>
        /// Declared async void, so it returns to the caller at the first await. AppResumed fires
        /// before the forced refetch; only after the refetch does the first LandingPage found in
        /// the current navigation stack recompute its visibility.
        /// </summary>
        public async void SendAppResumed()
        {
            AppResumed?.Invoke(this, null);

            if (CurrentCommunity != null)
            {
                await UpdateFeaturesForCommunity(CurrentCommunity, true);

                var navStack = NavigationManager.GetCurrentNavStack();
                Page landing = null;

                foreach (var page in navStack)
                {
                    if (page.GetType() == typeof(Views.LandingPage))
                    {
                        landing = page;
                        break;
                    }
                }
                if (landing != null)
                    ((landing.BindingContext as ViewModels.LandingViewModel))?.SetLandingDataVisibility();
            }

        }
    }
}

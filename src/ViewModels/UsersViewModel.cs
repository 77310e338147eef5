/*
 * Filters a caller-supplied list of selectable users by an All/Selected choice and by a
 * case-insensitive title search. Pick rebuilds Users whenever the filter or the search text
 * changes. Selection flags are copied back to the master list by Id, both when Users is replaced
 * and when items are toggled. After a toggle, SetSelectedUsers reports every selected user from
 * the master list, including users the current filter hides. The view opens on the Selected
 * filter.
 */
using PelraNor.Localization;
using PelraNor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelraNor.ViewModels
{
    public class UsersViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the caller's collection itself, so the IsSelected writes below change the caller's
        /// items.
        /// </summary>
        private readonly ObservableCollection<TaxonomyItem> _allUsers;

        private string _selectedUserSelectionFilter;
        private string _userName;
        private ObservableCollection<TaxonomyItem> _users;
        private ObservableCollection<string> _userSelectionFilterList;

        public delegate void SetSelectedUsersEventHandler(List<TaxonomyItem> users);

        public UsersViewModel(ObservableCollection<TaxonomyItem> users)
        {
            _allUsers = users;

            UserSelectionFilterList = new ObservableCollection<string> { Resource.All, Resource.Selected };
            // Opens showing only users who are already selected.
            SelectedUserSelectionFilter = UserSelectionFilterList.FirstOrDefault(x => x == Resource.Selected);

            Pick();
        }

        public event SetSelectedUsersEventHandler SetSelectedUsers;

        public void ItemToggled()
        {
            foreach (var x in Users)
            {
                // Copies the flag of every visible item into the master list.
                _allUsers.FirstOrDefault(y => y.Id == x.Id).IsSelected = x.IsSelected;
            }

            SetSelectedUsers?.Invoke(_allUsers.Where(x => x.IsSelected).ToList());
        }

        /// <summary>
        /// Syncs only the toggled user; an Id not in Users does nothing and raises no event.
        /// </summary>
        public void ItemUserToggled(int toggledUserId)
        {
            var usr = Users.FirstOrDefault(it => it.Id == toggledUserId);
            if (usr != null)
            {
                _allUsers.FirstOrDefault(y => y.Id == usr.Id).IsSelected = usr.IsSelected;
                SetSelectedUsers?.Invoke(_allUsers.Where(x => x.IsSelected).ToList());
            }
        }

        public ObservableCollection<TaxonomyItem> Users
        {
            get => _users;
            set
            {
                // Writes back the flags of the outgoing list before replacing it, so toggles are
                // not lost when the filter changes.
                if (Users != null)
                {
                    foreach (var x in Users)
                    {
                        _allUsers.FirstOrDefault(y => y.Id == x.Id).IsSelected = x.IsSelected;
                    }
                }

                _users = value;
                OnPropertyChanged("Users");
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged(nameof(UserName));

                    // A non-empty search switches to All through the backing field, which avoids a
                    // second Pick. For example, with Selected active, typing "an" lists every
                    // title containing "an", selected or not.
                    if (!string.IsNullOrEmpty(_userName))
                    {
                        _selectedUserSelectionFilter = Resource.All;
                        OnPropertyChanged("SelectedUserSelectionFilter");
                    }

                    Pick();
                }
            }
        }

        public ObservableCollection<string> UserSelectionFilterList
        {
            get => _userSelectionFilterList;
            set
            {
                _userSelectionFilterList = value;
                OnPropertyChanged(nameof(UserSelectionFilterList));
            }
        }

        public string SelectedUserSelectionFilter
        {
            get => _selectedUserSelectionFilter;
            set
            {
                // Setting the same filter again does not re-run Pick.
                if (_selectedUserSelectionFilter != value)
                {
                    _selectedUserSelectionFilter = value;
                    OnPropertyChanged(nameof(SelectedUserSelectionFilter));

                    Pick();
                }
            }
        }

        public event EventHandler UsersSelected;

        public void SendUsersSelectedEvent()
        {
            // Raised with null event args.
            UsersSelected?.Invoke(this, null);
        }

        private void Pick()
        {
            // An empty search keeps every user that passes the filter; otherwise the match is a
            // lower-cased substring test.
            Users = new ObservableCollection<TaxonomyItem>(_allUsers
                .Where(x => SelectedUserSelectionFilter == Resource.All ||
                                x.IsSelected)
                .Where(x => string.IsNullOrEmpty(UserName) ||
                                x.Title.ToLower().Contains(UserName.ToLower())));
        }

        private void Search()
        {
            // Applies only the search text and ignores the All/Selected filter.
            Users = new ObservableCollection<TaxonomyItem>(_allUsers
               .Where(x => string.IsNullOrEmpty(UserName) ||
                               x.Title.ToLower().Contains(UserName.ToLower())));
        }

        private void CanExecuteCommands(bool value)
        {
            // Only stores the flag; no commands here read it.
            _canExecuteCommands = value;
        }
    }
}

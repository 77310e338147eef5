/*
 * Edits a private copy of one board task and posts it to the server. The constructor clones the
 * task, builds a selectable user list and sets each picker from the task's values, falling back to
 * defaults when a value is missing. Picker values are held in their own fields and copied into the
 * task only when Save runs, together with the attached files. Users picked on UsersPage are
 * written into the task straight away through ShowSelectedUsers. Attachments already on the task
 * can be opened, after a download, but not removed, and server calls turn off every command
 * through the shared flag.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels
{
    /// <summary>
    /// Adds or edits one board task. The page edits a copy, so Cancel leaves the list as it was;
    /// Save sends it to the server and has the list reload.
    /// </summary>
    public class TaskDetailsViewModel : FormBaseViewModel
    {
        /// <summary>
        /// Only this status keeps a completion date on save; any other status clears it.
        /// </summary>
        private const string CompletedStatus = "Completed";

        /// <summary>
        /// Runs after a successful save, once the page has gone back.
        /// </summary>
        private readonly Action _reload;
        /// <summary>
        /// Sent to the server on save, together with the community id and the task.
        /// </summary>
        private readonly string _office;
        /// <summary>
        /// One list object lives as long as the page, so selections made on UsersPage are still
        /// ticked on the next visit.
        /// </summary>
        private readonly ObservableCollection<TaxonomyItem> _users;
        private string _selectedUsers;
        private TaxonomyItem _selectedCommunityBoardTaskType;
        private TaxonomyItem _selectedCommunityCommittee;
        private string _selectedReoccurrence;
        private string _selectedPriority;
        private string _selectedInternalTaskStatus;
        private DateTime? _completionDate;
        private DateTime _currentDate = DateTime.Today;

        public ICommand UsersSelectCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }
        public ICommand SaveCommand { get; protected set; }

        public TaskDetailsViewModel(LocalTask task, Action reload, string office)
        {
            _reload = reload;
            _office = office;
            // A JSON round trip makes an independent copy of every serialized member, including
            // lists such as AssignedTo and Attachments, so edits never reach the caller's object.
            Task = JsonConvert.DeserializeObject<LocalTask>(JsonConvert.SerializeObject(task));

            UsersSelectCommand = new Command(UsersSelect, () => _canExecuteCommands);
            CancelCommand = new Command(Back, () => _canExecuteCommands);
            SaveCommand = new Command(Save, () => _canExecuteCommands);
            // These two form commands get this class's own handlers here; the other form commands
            // refreshed below come from the base class.
            FileRemoveCommand = new Command<LocalFile>(FileRemove, (x) => _canExecuteCommands);
            OpenAttachmentCommand = new Command<LocalFile>(OpenAttachment, (x) => _canExecuteCommands);

            // New items carry the ticks, not the shared ones, so choosing users here cannot mark
            // the global list. A missing global list gives an empty one.
            _users = new ObservableCollection<TaxonomyItem>((SharePointConstants.Users ?? new List<TaxonomyItem>())
                .Select(x => new TaxonomyItem { Id = x.Id, Title = x.Title, IsSelected = Task.AssignedTo?.Contains(x.Id) == true }));
            // This rewrites AssignedTo from the known users. With AssignedTo [3, 9] and only user
            // 3 in the list, AssignedTo becomes [3] and the text shows user 3's title.
            ShowSelectedUsers(_users.Where(x => x.IsSelected).ToList());

            CommunityBoardTaskTypes = SharePointConstants.CommunityBoardTaskTypes;
            CommunityCommittees = SharePointConstants.CommunityCommittees;
            // An id that matches no entry, or a missing list, leaves the picker empty, and Save
            // then sends null.
            _selectedCommunityBoardTaskType = CommunityBoardTaskTypes?.FirstOrDefault(x => x.Id == Task.CommunityBoardTaskType);
            _selectedCommunityCommittee = CommunityCommittees?.FirstOrDefault(x => x.Id == Task.CommunityCommittee);
            // Missing values fall back to the first recurrence, "Normal" priority and the first
            // status.
            _selectedReoccurrence = Task.Recurrence ?? Reoccurrences[0];
            _selectedPriority = Task.Priority ?? "Normal";
            _selectedInternalTaskStatus = Task.TaskStatus ?? InternalTaskStatuses[0];
            _completionDate = Task.CompletionDate;

            // Existing attachments keep their server Guid in FullPath and have no Data;
            // OpenAttachment relies on both to download them.
            foreach (var attachment in Task.Attachments ?? new List<Attachment>())
                Files.Add(new LocalFile { LocalName = attachment.Name, FullPath = attachment.Guid, ImageInternal = ImagesCache.FileImage, CanBeDeleted = false });
        }

        public LocalTask Task { get; }

        /// <summary>
        /// The earliest start date the page offers: today for a new task, its start for an old one.
        /// </summary>
        public DateTime CurrentDate
        {
            get => _currentDate;
            set => SetProperty(ref _currentDate, value);
        }


        public List<string> Reoccurrences => SharePointConstants.Reoccurrences;
        public List<string> Priorities => SharePointConstants.Priorities;
        public List<string> InternalTaskStatuses => SharePointConstants.InternalTaskStatuses;
        public List<TaxonomyItem> CommunityBoardTaskTypes { get; }
        public List<TaxonomyItem> CommunityCommittees { get; }

        public string SelectedUsers
        {
            get => _selectedUsers;
            set => SetProperty(ref _selectedUsers, value);
        }

        public string SelectedReoccurrence
        {
            get => _selectedReoccurrence;
            set => SetProperty(ref _selectedReoccurrence, value);
        }

        public TaxonomyItem SelectedCommunityBoardTaskType
        {
            get => _selectedCommunityBoardTaskType;
            set => SetProperty(ref _selectedCommunityBoardTaskType, value);
        }

        public string SelectedPriority
        {
            get => _selectedPriority;
            set => SetProperty(ref _selectedPriority, value);
        }

        public string SelectedInternalTaskStatus
        {
            get => _selectedInternalTaskStatus;
            set => SetProperty(ref _selectedInternalTaskStatus, value);
        }

        public DateTime? CompletionDate
        {
            get => _completionDate;
            set => SetProperty(ref _completionDate, value);
        }

        public TaxonomyItem SelectedCommunityCommittee
        {
            get => _selectedCommunityCommittee;
            set => SetProperty(ref _selectedCommunityCommittee, value);
        }

        private void UsersSelect()
        {
            // The page receives the same _users list and reports the final picks through
            // SetSelectedUsers.
            var usersVM = new UsersViewModel(_users);
            usersVM.SetSelectedUsers += ShowSelectedUsers;
            NavigationManager.NavigateTo(new NavigationPage(new UsersPage(usersVM)));
        }

        private void ShowSelectedUsers(List<TaxonomyItem> users)
        {
            // Replaces the whole assignment, so users left unticked are removed from the task.
            Task.AssignedTo = users.Select(x => x.Id).ToList();
            SelectedUsers = string.Join(", ", users.Select(x => x.Title));
        }

        private async void FileRemove(LocalFile file)
        {
            // CanBeDeleted is false only for attachments loaded with the task; files added on this
            // page can be removed.
            if (file.CanBeDeleted)
                Files.Remove(file);
            else
                await AlertMessageHelper.ShowAlert(string.Empty, "You cannot delete existing attachments in a task. Only attachments you add can be deleted.", Resource.OK);
        }

        /// <summary>
        /// A file added here opens as on the other forms; one already on the task is downloaded first.
        /// </summary>
        private async void OpenAttachment(LocalFile file)
        {
            // Data is set only for files added on this page, and those open through the base
            // class.
            if (file.Data != null)
            {
                OpenAttachment(Files, file);
                return;
            }
            if (!Conn)
                return;
            CanExecuteCommands(false);
            IsBusy = true;
            // Downloaded by task id and the attachment Guid held in FullPath. Any status other
            // than OK opens nothing and shows no message.
            var response = await new RestManager().GetSharePointTaskAttachmentAsync(Task.Id, file.FullPath);
            if (response.StatusCode == HttpStatusCode.OK)
                await FileManagerHelper.SaveAndOpen(file.Name, await response.Content.ReadAsByteArrayAsync());
            IsBusy = false;
            CanExecuteCommands(true);
        }

        /// <summary>
        /// The title is required. A completion date is kept only for a completed task, today when
        /// none was picked.
        /// </summary>
        private async void Save()
        {
            if (string.IsNullOrWhiteSpace(Task.Title))
            {
                await AlertMessageHelper.ShowAlert("", "Please enter the task title.", Resource.OK);
                return;
            }
            if (!Conn)
                return;

            // The picker values reach the task only here, so a cancelled page never changes it.
            Task.Recurrence = SelectedReoccurrence;
            Task.Priority = SelectedPriority;
            Task.TaskStatus = SelectedInternalTaskStatus;
            Task.CommunityBoardTaskType = SelectedCommunityBoardTaskType?.Id;
            Task.CommunityCommittee = SelectedCommunityCommittee?.Id;
            // For example, status Completed with no date picked saves today. Any other status
            // saves null, even if a date was picked.
            Task.CompletionDate = SelectedInternalTaskStatus == CompletedStatus ? CompletionDate ?? DateTime.Today : null;
            Task.Attachments = ToAttachments(Files);

            CanExecuteCommands(false);
            IsBusy = true;
            // With no stored community, the id sent is null.
            var community = PropertiesManager.GetValue<Community>("Community");
            var response = await new RestManager().SaveSharePointTaskAsync(new Tuple<string, string, LocalTask>(community?.CommunityId, _office, Task));
            IsBusy = false;
            CanExecuteCommands(true);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Goes back first, then has the list reload.
                Back();
                _reload?.Invoke();
            }
            else
                await AlertMessageHelper.ShowAlert("", "Server communication error occurred. Please try again later.", Resource.OK);
        }

        private void CanExecuteCommands(bool value)
        {
            // Includes the inherited form and navigation commands, so nothing on the page can be
            // tapped during a server call.
            _canExecuteCommands = value;
            ((Command)UsersSelectCommand).ChangeCanExecute();
            ((Command)CancelCommand).ChangeCanExecute();
            ((Command)SaveCommand).ChangeCanExecute();
            ((Command)FileAddCommand).ChangeCanExecute();
            ((Command)PickPhotoCommand).ChangeCanExecute();
            ((Command)TakePhotoCommand).ChangeCanExecute();
            ((Command)FileRemoveCommand).ChangeCanExecute();
            ((Command)OpenAttachmentCommand).ChangeCanExecute();
            ((Command)ShowMenuCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
        }
    }
}

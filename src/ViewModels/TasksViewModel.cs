/*
 * Loads and shows a paged, status-filtered and name-searchable list of board tasks for the
 * community the user picks, and opens task details for viewing or adding. Choosing a community
 * saves it, refreshes its features and either sends homeowners to the landing page or loads the
 * task statuses, which then triggers loading the first block of tasks. Each block fetch goes
 * through RefreshTasks, which fills _allTasks, resolves assignee names and hands off to Pick for
 * display. The paging fields _nextPageUrl, _historyPagesUrl and _currentPageNumber are shared by
 * next, previous and reset. All commands are switched off through _canExecuteCommands while any of
 * these async steps runs.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels
{
    public class TasksViewModel : BaseViewModel
    {
        #region tasks page paginator

        public bool IsNextVisible => !string.IsNullOrEmpty(_nextPageUrl);
        public bool IsPrevVisible => _historyPagesUrl.Count > 0;
        /// <summary>
        /// Shows the range of rows on the current page as if each page holds 100 tasks; for
        /// example, with _currentPageNumber 2 and 37 loaded tasks it yields "201 - 237".
        /// </summary>
        public string CurrentPageTasksQuan
        {
            get
            {
                if (Tasks != null)
                    return $"{_currentPageNumber * 100 + 1} - {_currentPageNumber * 100 + Tasks.Count}"; 
                else
                    return "";
            }
        }
        public bool IsPaginatorVisible => IsNextVisible || IsPrevVisible;
        /// <summary>
        /// URL of the block after the current one, taken from the last successful response; empty
        /// means there is no further page.
        /// </summary>
        private string _nextPageUrl = "";
        /// <summary>
        /// URLs of blocks loaded after the first page. After a successful fetch its last entry is
        /// the URL of the page now shown, so the entry before it is the previous page.
        /// </summary>
        private readonly List<string> _historyPagesUrl = new List<string>();
        private int _currentPageNumber = 0;

        #endregion

        #region COMMANDS

        public ICommand TaskSelectCommand { protected set; get; }
        public ICommand TaskAddCommand { protected set; get; }
        public ICommand NextPageCommand { protected set; get; }
        public ICommand PrevPageCommand { protected set; get; }
        public ICommand SearchCommand { protected set; get; }
        public ICommand ClearSearchCommand { protected set; get; }
        #endregion
        public TasksViewModel()
        {
            // Every command's can-execute check reads the same _canExecuteCommands flag, so
            // CanExecuteCommands enables or disables them all together.
            TaskSelectCommand = new Command<LocalTask>(TaskSelect, (x) => _canExecuteCommands);
            TaskAddCommand = new Command(TaskAdd, () => _canExecuteCommands);
            NextPageCommand = new Command(LoadNextPage, () => _canExecuteCommands);
            PrevPageCommand = new Command(LoadPrevPage, () => _canExecuteCommands);
            SearchCommand = new Command(Search, () => _canExecuteCommands);
            ClearSearchCommand = new Command(ClearSearch, () => _canExecuteCommands);

            // Placeholder status list until LoadTasksForCommunity replaces it with the statuses
            // the server reports.
            TaskStatuses = new ObservableCollection<string>()
            {
                Resource.All,
                Enums.TaskStatuses.Pending.ToString(),
                Enums.TaskStatuses.Completed.ToString(), 
            };

            Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
            // Restores the saved community by Id, or falls back to the first one, so Communities
            // must not be empty. Assigning it runs the SelectedCommunity setter, which starts the
            // whole feature-check and task-loading chain.
            SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];

        }
        public bool BackButtonIsVisible => true;
        public ObservableCollection<Community> Communities
        {
            get => _communities;
            set
            {
                if (_communities != value)
                {
                    _communities = value;
                    OnPropertyChanged(nameof(Communities));
                }
            }
        }
        public Community SelectedCommunity
        {
            get => _selectedCommunity;
            set
            {
                if (_selectedCommunity != value)
                {
                    _selectedCommunity = value;
                    OnPropertyChanged(nameof(SelectedCommunity));
                    // Community is derived from SelectedCommunity, so its binding has to be told
                    // to refresh as well.
                    OnPropertyChanged(nameof(Community));
                    PropertiesManager.SetValue("Community", value);
                    // The choice and its role are persisted so the next TasksViewModel restores
                    // this community.
                    PropertiesManager.SetValue("Role", value.Role);
                    //Update features
                    CheckFeatureAvailable();
                }
            }
        }
        public ObservableCollection<string> TaskStatuses
        {
            get => _taskStatuses;
            set
            {
                if (_taskStatuses != value)
                {
                    _taskStatuses = value;
                    OnPropertyChanged(nameof(TaskStatuses));
                }
            }
        }
        public string SelectedTaskStatus
        {
            get => _selectedTaskStatus;
            set
            {
                if (_selectedTaskStatus != value)
                {
                    // Any status chosen from the UI reloads the list from the first page with the
                    // new filter; LoadTasksForCommunity sets the backing field directly to avoid
                    // this reload.
                    SetProperty(ref _selectedTaskStatus, value);

                    if (_selectedTaskStatus != null)
                    {
                        LoadInitialBlockOfTasks();
                    }
                }
            }
        }
        public string Community => SelectedCommunity.Name;
        public ImageSource PlusImage => ImagesCache.PlusForListsImage;
        public bool ArrowIsVisible => Communities.Count > 1;
        public ObservableCollection<LocalTask> Tasks
        {
            get => _tasks;
            set
            {
                _tasks = value;
                OnPropertyChanged(nameof(Tasks));
            }
        }
        /// <summary>
        /// Last fetched block before display; Pick copies it into Tasks.
        /// </summary>
        private ObservableCollection<LocalTask> _allTasks;
        private ObservableCollection<Community> _communities;
        private Community _selectedCommunity;
        private LocalTask _selectedTask;
        private string _selectedTaskStatus;
        private string _taskName;
        private string _attachments;
        private ObservableCollection<LocalTask> _tasks;
        private ObservableCollection<string> _taskStatuses;
        public LocalTask SelectedTask
        {
            get => _selectedTask;
            set
            {
                if (_selectedTask != value)
                {
                    _selectedTask = value;
                    OnPropertyChanged(nameof(SelectedTask));
                }
            }
        }
        public string TaskName
        {
            get => _taskName;
            set
            {
                if (_taskName != value)
                {
                    _taskName = value;
                    OnPropertyChanged(nameof(TaskName));
                }
            }
        }
        public string Attachments
        {
            get => _attachments;
            set
            {
                if (_attachments != value)
                {
                    _attachments = value;
                    OnPropertyChanged(nameof(Attachments));
                }
            }
        }

        public bool IsPortraitMode
        {
            get => _isPortraitMode;
            set => SetProperty(ref _isPortraitMode, value);
        }
        /// <summary>
        /// Starts in portrait until the view reports otherwise.
        /// </summary>
        private bool _isPortraitMode = true;

        #region Сommon functions to list modules

        /// <summary>
        /// Runs whenever the community changes. Commands stay disabled only while the features are
        /// updated. Homeowners are moved to the landing page with the navigation stack cleared.
        /// Everyone else gets the search text reset, which also gives TaskName a non-null value
        /// before RefreshTasks calls Trim on it, and then reloads statuses and tasks.
        /// </summary>
        private async void CheckFeatureAvailable()
        {
            CanExecuteCommands(false);
            IsBusy = true;
            await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity, false);
            IsBusy = false;
            CanExecuteCommands(true);

            if (SelectedCommunity.Role == Roles.Homeowner)
            {
                NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
                NavigationManager.ClearNavigationStack();
            }
            else
            {
                TaskName = string.Empty;
                await LoadTasksForCommunity();
            }
        }
        private async void TaskSelect(LocalTask task)
        {
            // The SharePoint users and terms are loaded lazily on the first selection. The second
            // null check catches the case where that loading did not fill CommunityCommittees, and
            // reports an error instead of opening details.
            if (SharePointConstants.CommunityCommittees == null)
            {
                CanExecuteCommands(false);
                IsBusy = true;
                await SharePointConstants.InitUsers();
                await SharePointConstants.InitTerms();
                IsBusy = false;
                CanExecuteCommands(true);
            }

            if (SharePointConstants.CommunityCommittees == null)
            {
                await AlertMessageHelper.ShowAlert("", "Server communication error occurred. Please try again later.", Resource.OK);
                return;
            }

            if (Conn)
            {
                CanExecuteCommands(false);
                IsBusy = true;
                await Task.Delay(5);
                // Clears the list's selection before navigating away.
                SelectedTask = null;

                // The details view model is built off the UI thread. It receives
                // LoadInitialBlockOfTasks as a callback so the details page can make this list
                // reload from its first page. The task must have a StartDate, because .Value is
                // read.
                var taskVM = await Task.Run(() => GetDetailsViewModelAsync(task));
                taskVM.CurrentDate = task.StartDate.Value;
                NavigationManager.NavigateTo(new NavigationPage(new TaskDetailsPage(taskVM)));
                IsBusy = false;
                CanExecuteCommands(true);
            }
        }
        private async Task<TaskDetailsViewModel> GetDetailsViewModelAsync(LocalTask task)
        {
            await Task.Delay(5);
            return new TaskDetailsViewModel(task, LoadInitialBlockOfTasks, _selectedCommunity.Office);
        }

        /// <summary>
        /// Follows the same lazy SharePoint initialisation and Conn check as TaskSelect, but opens
        /// details for a new task whose start and due dates are both now.
        /// </summary>
        private async void TaskAdd()
        {
            if (SharePointConstants.CommunityCommittees == null)
            {
                CanExecuteCommands(false);
                IsBusy = true;
                await SharePointConstants.InitUsers();
                await SharePointConstants.InitTerms();
                IsBusy = false;
                CanExecuteCommands(true);
            }

            if (SharePointConstants.CommunityCommittees == null)
            {
                await AlertMessageHelper.ShowAlert("", "Server communication error occurred. Please try again later.", Resource.OK);
                return;
            }

            if (Conn)
            {
                CanExecuteCommands(false);
                IsBusy = true;
                var taskVM = await Task.Run(() => GetDetailsViewModelAsync(new LocalTask() { StartDate = DateTime.Now, DueDate = DateTime.Now }));
                NavigationManager.NavigateTo(new NavigationPage(new TaskDetailsPage(taskVM)));
                IsBusy = false;
                CanExecuteCommands(true);
            }
        }
        /// <summary>
        /// Rebuilds Tasks from _allTasks and stripes the rows by their 1-based position: odd rows
        /// get the white colour and even rows get the gray one, so the first task is white and the
        /// second gray.
        /// </summary>
        private void Pick()
        {
            Tasks = new ObservableCollection<LocalTask>(_allTasks);
            var grayColor = ColorsHelper.ListGrayBackColor;
            var whiteColor = ColorsHelper.ListWhiteBackColor;
            var number = 0;
            foreach (var task in Tasks)
            {
                number++;
                task.BackgroundColor = number % 2 == 0 ? grayColor : whiteColor;
            }
        }

        public void UpdateCurrentListPresentation()
        {
            Pick();
        }

        #endregion

        #region tasks functions

        /// <summary>
        /// Builds the status filter list. It always starts with Resource.All, adds each non-null
        /// status from the server, and makes sure "Pending Board Approval" is present. If the
        /// request fails, only those two entries remain.
        /// </summary>
        private async Task LoadTasksForCommunity()
        {
            CanExecuteCommands(false);
            IsBusy = true;

            var response = await new RestManager().GetSharePointTaskStatusesListAsync(new Tuple<string, string, string>(SelectedCommunity.CommunityId, SelectedCommunity.Office, "Board Tasks"));
            var statuses = new List<string>() { Resource.All };
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();
                List<string> lstStatuses = JsonConvert.DeserializeObject<List<string>>(content);
                foreach (var item in lstStatuses)
                {
                    if (item != null)
                        statuses.Add(item);
                }
            }

            if (!statuses.Contains("Pending Board Approval"))
                statuses.Add("Pending Board Approval");
            // After sorting, Resource.All is placed alphabetically like any other entry rather
            // than kept first.
            statuses.Sort();

            TaskStatuses = new ObservableCollection<string>(statuses);
            // Defaults the filter to the pending-approval status. It is written to the field and
            // then announced, so the setter's reload is bypassed and the list loads exactly once,
            // through the call below.
            var selStatus = TaskStatuses.FirstOrDefault(it => it.StartsWith("Pending Board Approval"));
            if (selStatus == null)
                _selectedTaskStatus = statuses[0];
            else
                _selectedTaskStatus = selStatus;
            OnPropertyChanged(nameof(SelectedTaskStatus));

            IsBusy = false;
            CanExecuteCommands(true);

            LoadInitialBlockOfTasks();
        }

        /// <summary>
        /// Resets all paging state to page zero before fetching, so the next and previous buttons
        /// start over from the first block of the current filter.
        /// </summary>
        private async void LoadInitialBlockOfTasks()
        {
            _nextPageUrl = "";
            _historyPagesUrl.Clear();
            _currentPageNumber = 0;
            await RefreshTasks();
        }

        /// <summary>
        /// An empty dataBlockUrl runs a fresh query with the selected status and trimmed search
        /// text. A non-empty one fetches that block by URL. If the task request fails, tasks stays
        /// empty and the paging fields are left unchanged.
        /// </summary>
        private async Task RefreshTasks(string dataBlockUrl = "")
        {
            CanExecuteCommands(false);
            IsBusy = true;

            var tasks = new List<LocalTask>();
            HttpResponseMessage response;
            if (string.IsNullOrEmpty(dataBlockUrl))
            {
                var data = new Tuple<string, string, string, string, string>(SelectedCommunity.CommunityId, SelectedCommunity.Office, "Board Tasks", SelectedTaskStatus, TaskName.Trim());
                response = await new RestManager().GetSharePointTaskListAsync(data);
            }
            else
            {
                response = await new RestManager().GetSharePointTaskListBlockAsync(new Tuple<string, string, string>(SelectedCommunity.CommunityId, SelectedCommunity.Office, dataBlockUrl));
            }
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();
                TasksListBlock tasksBlock = JsonConvert.DeserializeObject<TasksListBlock>(content);
                tasks = tasksBlock.TaskList;

                // Pushes the URL that was just loaded into the history before storing the next
                // one. On the first page _nextPageUrl is still empty, so nothing is pushed and the
                // history stays empty there.
                if (!string.IsNullOrEmpty(_nextPageUrl))
                    _historyPagesUrl.Add(_nextPageUrl);
                _nextPageUrl = tasksBlock.NextBlockUrl;
            }

            // Get users
            var users = new List<TaxonomyItem>();
            // The office's users are fetched on every refresh so that assignee ids can be turned
            // into display names.
            response = await new RestManager().GetSharePointUsersFromOfficeAsync(SelectedCommunity.Office);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();
                users = JsonConvert.DeserializeObject<List<TaxonomyItem>>(content);
            }

            // Joins the titles of matching users with ", ". For example, ids 3 and 7 mapping to
            // "Ann" and "Bo" give "Ann, Bo, ", which is trimmed to "Ann, Bo". Ids with no matching
            // user are skipped, and with no matches the string stays empty and is not trimmed.
            foreach (var task in tasks)
            {
                task.UsersAssignedTo = string.Empty;
                task.AssignedTo?.ForEach(x =>
                {
                    var user = users.FirstOrDefault(y => y.Id == x);
                    if (user != null)
                    {
                        task.UsersAssignedTo += user.Title + ", ";
                    }
                });

                if (task.UsersAssignedTo.Length > 1)
                    task.UsersAssignedTo = task.UsersAssignedTo.Substring(0, task.UsersAssignedTo.Length - 2);
            }

            _allTasks = new ObservableCollection<LocalTask>(tasks);
            Pick();

            IsBusy = false;
            CanExecuteCommands(true);

            // The paginator properties are computed from the paging fields, so they are announced
            // only after those fields and Tasks are final.
            OnPropertyChanged(nameof(IsNextVisible));
            OnPropertyChanged(nameof(IsPrevVisible));
            OnPropertyChanged(nameof(CurrentPageTasksQuan));
            OnPropertyChanged(nameof(IsPaginatorVisible));
        }
        private async void LoadNextPage()
        {
            if (!string.IsNullOrEmpty(_nextPageUrl))
            {
                // The page number goes up before the fetch so CurrentPageTasksQuan shows the new
                // range.
                _currentPageNumber++;
                await RefreshTasks(_nextPageUrl);
            }
        }

        private async void LoadPrevPage()
        {
            // Going back needs at least two history entries: the last is the current page and the
            // one before it is the target. For example, with history [U2, U3] showing page 3, U3
            // is removed and U2 is reloaded. Clearing _nextPageUrl keeps RefreshTasks from pushing
            // U2 a second time. With one entry or none, the previous page is the first one, so
            // paging is reset instead.
            if (_historyPagesUrl.Count > 1)
            {
                var url = _historyPagesUrl[_historyPagesUrl.Count - 2];
                _historyPagesUrl.RemoveAt(_historyPagesUrl.Count - 1);
                _nextPageUrl = "";
                if (_currentPageNumber > 0)
                    _currentPageNumber -= 1;
                await RefreshTasks(url);
            }
            else
            {
                LoadInitialBlockOfTasks();
            }
        }

        /// <summary>
        /// The search runs as a fresh query from page zero using the current TaskName.
        /// </summary>
        private void Search()
        {
            LoadInitialBlockOfTasks();
        }
        private void ClearSearch()
        {
            TaskName = string.Empty;
            LoadInitialBlockOfTasks();
        }

        #endregion

        /// <summary>
        /// Sets the shared flag, then asks each command to re-query it so bound controls update.
        /// The menu and back commands are included here as well.
        /// </summary>
        private void CanExecuteCommands(bool value)
        {
            _canExecuteCommands = value;
            ((Command)TaskSelectCommand).ChangeCanExecute();
            ((Command)NextPageCommand).ChangeCanExecute();
            ((Command)PrevPageCommand).ChangeCanExecute();
            ((Command)TaskAddCommand).ChangeCanExecute();
            ((Command)ShowMenuCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
            ((Command)SearchCommand).ChangeCanExecute();
            ((Command)ClearSearchCommand).ChangeCanExecute();
        }
    }
}

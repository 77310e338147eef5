/*
 * These tests drive the app through the Phone that the fixture's Open returns, then check the
 * rendered text in _app.Screen and _app.PageTitle alongside the records held in _app.Data. Reads
 * and changes of the shared task and archive lists are made under _app.Data.Lock, because every
 * test in the "app" collection shares the same fixture and data. A test that adds or changes seed
 * records undoes the change in a finally block, so the tests that follow see the seed again.
 * OpenBoardTasks and OpenRecordArchive sign in as the board member and assert the expected page
 * before a test goes on.
 */
using PelraNor.Device;
using PelraNor.Server;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// BoardVue's board tasks (list, filters, paging, add, edit, assignees, attachments) and the
/// record archive (search, filter, pages, PDF preview) against the stand-in servers.
/// </summary>
[Collection("app")]
public class BoardTasksAndArchiveTests
{
    /// <summary>
    /// The fixture is shared across the collection, so any state a test leaves behind is seen by
    /// later tests.
    /// </summary>
    readonly AppFixture _app;

    public BoardTasksAndArchiveTests(AppFixture app)
    {
        _app = app;
    }

    /// <summary>
    /// Asserting the title here makes a failed sign-in or a wrong navigation fail at once rather
    /// than in a later assertion.
    /// </summary>
    Phone OpenBoardTasks()
    {
        var phone = _app.Open("Board Tasks", null, BoardMember, BoardMemberPassword);
        Assert.Equal("== TasksPage ==", _app.PageTitle);
        return phone;
    }

    Phone OpenRecordArchive()
    {
        var phone = _app.Open("Record Archive", null, BoardMember, BoardMemberPassword);
        Assert.Equal("== RecordArchivePage ==", _app.PageTitle);
        return phone;
    }


    /// <summary>
    /// Returns null when no task has that title, so callers that dereference the result throw if
    /// the save did not happen.
    /// </summary>
    BoardTaskRecord SavedTask(string title)
    {
        lock (_app.Data.Lock)
            return _app.Data.BoardTasks.FirstOrDefault(t => t.Title == title);
    }

    /// <summary>
    /// The predicate runs inside the lock, so it must not take the lock again or call back into the
    /// app.
    /// </summary>
    void RemoveTasks(Func<BoardTaskRecord, bool> which)
    {
        lock (_app.Data.Lock)
            _app.Data.BoardTasks.RemoveAll(t => which(t));
    }

    [Fact]
    public void BoardTasks_ListsPendingTasks_AndFiltersByStatusAndName()
    {
        var phone = OpenBoardTasks();

        var screen = _app.Screen;
        // The list opens filtered to Pending Board Approval, so the completed clubhouse task is
        // hidden until the filter changes.
        Assert.Contains("pick Task Status = Pending Board Approval", screen);
        Assert.Contains("<Repaint the pool fence>", screen);
        Assert.Contains("<Robert Lee, Maria Gomez>", screen);
        Assert.DoesNotContain("<Replace clubhouse lights>", screen);

        phone.Pick("Task Status", "Completed");
        Assert.Contains("<Replace clubhouse lights>", _app.Screen);
        Assert.DoesNotContain("<Repaint the pool fence>", _app.Screen);

        phone.Pick("Task Status", "All");
        // The upper-case query still finds "Approve the 2027 budget", which shows that matching
        // ignores case.
        phone.Fill("Search", "BUDGET");
        phone.Tap("search.png");
        Assert.Contains("<Approve the 2027 budget>", _app.Screen);
        Assert.DoesNotContain("<Review landscaping bids>", _app.Screen);

        // Clearing drops only the search text, and the status stays at All, so the in-progress and
        // completed tasks both return.
        phone.Tap("clear.png");
        Assert.Contains("<Review landscaping bids>", _app.Screen);
        Assert.Contains("<Replace clubhouse lights>", _app.Screen);
    }

    [Fact]
    public void BoardTasks_PagesOfAHundred_ByTheServersNextBlock()
    {
        // Ids 1001–1130 stay clear of the seed ids, and the finally block removes exactly that
        // range; the 130 added tasks plus the seed's pending tasks give the "101 - 132" range on
        // the second page.
        lock (_app.Data.Lock)
            for (var i = 1; i <= 130; i++)
                _app.Data.BoardTasks.Add(new BoardTaskRecord { Id = 1000 + i, CommunityId = "WC001", List = "Board Tasks", Title = $"Paged task {i:000}", TaskStatus = "Pending Board Approval" });
        try
        {
            var phone = OpenBoardTasks();
            Assert.Contains("1 - 100", _app.Screen);
            // The first page has no left arrow, and the last page has no right arrow.
            Assert.DoesNotContain("arrowleft", _app.Screen);

            phone.Tap("arrowright.png");
            Assert.Contains("101 - 132", _app.Screen);
            Assert.Contains("<Paged task 130>", _app.Screen);
            Assert.DoesNotContain("arrowright", _app.Screen);

            phone.Tap("arrowleft.png");
            Assert.Contains("1 - 100", _app.Screen);
            Assert.Contains("<Repaint the pool fence>", _app.Screen);
        }
        finally
        {
            RemoveTasks(t => t.Id > 1000 && t.Id <= 1130);
        }
    }

    [Fact]
    public void BoardTasks_AddTask_WithAssigneeAndType_IsSavedAndListed()
    {
        try
        {
            var phone = OpenBoardTasks();
            phone.Tap("plus.png");
            Assert.Equal("== TaskDetailsPage ==", _app.PageTitle);
            // A new task's first date field starts at today.
            Assert.Contains($"date 1 = {DateTime.Today:yyyy-MM-dd}", _app.Screen);

            // The title entry has no label, so it is addressed by the empty string.
            phone.Fill("", "Fix the north gate");
            phone.Tap("edit.png");
            Assert.Equal("== UsersPage ==", _app.PageTitle);
            // It opens on the selected users, none yet; a search looks among all.
            Assert.DoesNotContain("toggle 1", _app.Screen);
            // The lower-case query "tom" finds "Tom Fischer", and the unrelated "Maria Gomez" is
            // filtered out.
            phone.Fill("Search", "tom");
            Assert.Contains("- Tom Fischer | toggle 1 (off)", _app.Screen);
            Assert.DoesNotContain("Maria Gomez", _app.Screen);
            phone.Toggle(1);
            phone.Tap("OK");

            Assert.Contains("<Tom Fischer>", _app.Screen);
            // The unlabelled pickers are chosen by the option text alone.
            _app.Phone.Pick("", "Repair");
            _app.Phone.Pick("", "High");
            // PickFile queues the file name and bytes that the attach button then takes.
            _app.PickFile("gate.txt", "North gate quote"u8.ToArray());
            phone.Tap("imageplus.png");
            Assert.Contains("gate.txt", _app.Screen);
            phone.Tap("Save");

            Assert.Equal("== TasksPage ==", _app.PageTitle);
            Assert.Contains("<Fix the north gate>", _app.Screen);
            // Checks the stored record, not only the list, so the assignee, type, priority,
            // default status and community all reached the server.
            var saved = SavedTask("Fix the north gate");
            Assert.Equal("gate.txt", Assert.Single(saved.Attachments).Name);
            Assert.Equal(new[] { 303 }, saved.AssignedTo);
            Assert.Equal(2, saved.CommunityBoardTaskType);
            Assert.Equal("High", saved.Priority);
            Assert.Equal("Pending Board Approval", saved.TaskStatus);
            Assert.Equal("WC001", saved.CommunityId);
        }
        finally
        {
            RemoveTasks(t => t.Title == "Fix the north gate");
        }
    }

    [Fact]
    public void BoardTasks_AddTask_WithoutTitle_IsRefused()
    {
        var phone = OpenBoardTasks();
        // The task count is taken before and after under the lock, which shows the refused save
        // stored nothing.
        int count;
        lock (_app.Data.Lock)
            count = _app.Data.BoardTasks.Count;

        phone.Tap("plus.png");
        phone.Tap("Save");

        Assert.Contains("Please enter the task title.", _app.Screen);
        phone.Tap("OK");
        Assert.Equal("== TaskDetailsPage ==", _app.PageTitle);
        lock (_app.Data.Lock)
            Assert.Equal(count, _app.Data.BoardTasks.Count);
    }

    [Fact]
    public void BoardTasks_EditTask_SavesTheChange_AndCancelKeepsTheOld()
    {
        try
        {
            var phone = OpenBoardTasks();
            // The landscaping task is In Progress, so the filter must change before it can be
            // tapped.
            phone.Pick("Task Status", "In Progress");
            phone.Tap("Review landscaping bids");
            Assert.Equal("== TaskDetailsPage ==", _app.PageTitle);
            Assert.Contains("[] Review landscaping bids", _app.Screen);

            phone.Fill("", "Changed but cancelled");
            // Cancel returns to the list without saving, so the old title is still shown.
            phone.Tap("Cancel");
            Assert.Contains("<Review landscaping bids>", _app.Screen);

            phone.Tap("Review landscaping bids");
            phone.Fill("", "Review the landscaping bids");
            _app.Phone.Pick("", "Low");
            phone.Tap("Save");

            Assert.Equal("== TasksPage ==", _app.PageTitle);
            Assert.Contains("<Review the landscaping bids>", _app.Screen);
            var saved = SavedTask("Review the landscaping bids");
            // Id 4 is the same record, so editing updated it in place rather than adding a new
            // task.
            Assert.Equal(4, saved.Id);
            Assert.Equal("Low", saved.Priority);
            // The assignees, which were not touched, survive the save.
            Assert.Equal(new[] { 302 }, saved.AssignedTo);
        }
        finally
        {
            // Restores the seed title and priority so other tests find the task as seeded.
            lock (_app.Data.Lock)
            {
                var task = _app.Data.BoardTasks.First(t => t.Id == 4);
                task.Title = "Review landscaping bids";
                task.Priority = "Normal";
            }
        }
    }

    [Fact]
    public void BoardTasks_CompletionDate_IsKeptOnlyForACompletedTask()
    {
        try
        {
            var phone = OpenBoardTasks();
            phone.Tap("Repaint the pool fence");
            // The third date is set while the status is still pending, and the save stores no
            // completion date.
            phone.SetDate(3, new DateTime(2026, 12, 1));
            phone.Tap("Save");
            Assert.Null(SavedTask("Repaint the pool fence").CompletionDate);

            // The filter is set to All so the task can be reopened whatever status the list is
            // showing.
            phone.Pick("Task Status", "All");
            phone.Tap("Repaint the pool fence");
            _app.Phone.Pick("", "Completed");
            phone.SetDate(3, new DateTime(2026, 12, 1));
            phone.Tap("Save");
            var saved = SavedTask("Repaint the pool fence");
            Assert.Equal("Completed", saved.TaskStatus);
            // Only the date part is compared, so any time of day the save adds does not matter.
            Assert.Equal(new DateTime(2026, 12, 1), saved.CompletionDate?.Date);
        }
        finally
        {
            lock (_app.Data.Lock)
            {
                var task = _app.Data.BoardTasks.First(t => t.Id == 1);
                task.TaskStatus = "Pending Board Approval";
                task.CompletionDate = null;
            }
        }
    }

    [Fact]
    public void BoardTasks_AttachmentOnTheServer_IsListed_AndOpensDownloaded()
    {
        // The attachment is put on task 2 on the server before the app opens, so it arrives with
        // the task.
        lock (_app.Data.Lock)
            _app.Data.BoardTasks.First(t => t.Id == 2).Attachments = new List<TaskAttachment>
            {
                new TaskAttachment { Name = "fence-quote.pdf", Guid = "q1", Data = new byte[] { 37, 80, 68, 70 } }
            };
        try
        {
            var phone = OpenBoardTasks();
            phone.Tap("Approve the 2027 budget");
            Assert.Contains("<fence-quote.pdf>", _app.Screen);

            phone.Tap("fence-quote.pdf");
            // Opened records what the phone was asked to open; a path ending in the attachment
            // name shows that the file was downloaded locally first.
            Assert.Contains(phone.Opened, opened => opened.EndsWith("fence-quote.pdf"));
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.BoardTasks.First(t => t.Id == 2).Attachments = null;
        }
    }

    [Fact]
    public void BoardTasks_CommunityWhereTheUserIsAHomeowner_GoesToTheLandingPage()
    {
        var phone = OpenBoardTasks();

        // Picking a community where this user is a homeowner leaves the board pages for the
        // landing page.
        phone.Pick("", "Cedar Ridge");

        Assert.Equal("== LandingPage ==", _app.PageTitle);
    }

    [Fact]
    public void RecordArchive_ListsTheClientsRecords_TenAPage_WithTheTotal()
    {
        var phone = OpenRecordArchive();

        var screen = _app.Screen;
        // Twelve records at ten a page make two pages, "1 / 2", and the record at "9 Other Rd"
        // belongs to another client and is not listed.
        Assert.Contains("Total: 12", screen);
        Assert.Contains("1 / 2", screen);
        Assert.Contains("<03/04/2021>", screen);
        Assert.DoesNotContain("9 Other Rd", screen);

        phone.Tap("arrowright.png");
        Assert.Contains("2 / 2", _app.Screen);
        Assert.Contains("<Insurance>", _app.Screen);
        // The second page holds the remaining two records, so the Survey record from page one is
        // absent.
        Assert.DoesNotContain("<Survey>", _app.Screen);
    }

    [Fact]
    public void RecordArchive_SearchTextAndFilter_NarrowTheRecords()
    {
        var phone = OpenRecordArchive();

        // The search text narrows the total to 2, and clearing it brings the total back to 12.
        phone.Fill("Search", "240 willow");
        phone.Tap("search.png");
        Assert.Contains("Total: 2", _app.Screen);
        Assert.Contains("<Invoice>", _app.Screen);
        phone.Tap("clear.png");
        Assert.Contains("Total: 12", _app.Screen);

        phone.Tap("filter.png");
        Assert.Equal("== RecordArchiveFilterPage ==", _app.PageTitle);
        // BookPage is not a field the app knows, so it gets no row.
        Assert.DoesNotContain("Book and Page", _app.Screen);
        phone.Pick("", "Minutes");
        // With Minutes picked and the second date set, only the two Minutes records dated before
        // 2023 remain.
        phone.SetDate(2, new DateTime(2023, 1, 1));
        phone.Tap("Apply filter");
        Assert.Contains("Total: 2", _app.Screen);
        Assert.Contains("<10/17/2022>", _app.Screen);
        Assert.Contains("<01/18/2021>", _app.Screen);

        phone.Tap("filter.png");
        phone.Pick("", "Deed");
        // Cancel leaves the applied filter unchanged, so the Deed pick is discarded and the total
        // stays at 2.
        phone.Tap("Cancel");
        Assert.Contains("Total: 2", _app.Screen);

        phone.Tap("filter.png");
        // Reopening the filter page shows the applied Minutes pick.
        Assert.Contains("pick = Minutes", _app.Screen);
        phone.Tap("Reset filter");
        Assert.Contains("Total: 12", _app.Screen);
    }

    [Fact]
    public void RecordArchive_TappingARecord_PollsItsPreviewUntilReady_ThenOpensThePdf()
    {
        try
        {
            var phone = OpenRecordArchive();

            // The tap returns only after the polling and the opening have finished, since the
            // assertions follow with no wait.
            phone.Tap("Survey");

            Assert.Contains(phone.Opened, opened => opened.EndsWith("record_107.pdf"));
            lock (_app.Data.Lock)
                Assert.Equal("COMPLETED", _app.Data.ArchiveRecords.First(r => r.DataRecordId == 107).Preview);
            Assert.Equal("== RecordArchivePage ==", _app.PageTitle);
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.ArchiveRecords.First(r => r.DataRecordId == 107).Preview = null;
        }
    }

    [Fact]
    public void RecordArchive_CouponRecordIsRefused_AndABrokenFileIsRegenerated()
    {
        try
        {
            var phone = OpenRecordArchive();

            phone.Tap("Invoice");
            Assert.Contains("This record is not available for preview.", _app.Screen);
            phone.Tap("OK");

            // This record is tapped by its date, and its Preview is set back to "BROKEN"
            // afterwards, so every run exercises the regeneration path.
            phone.Tap("07/17/2023");
            Assert.Contains(phone.Opened, opened => opened.EndsWith("record_106.pdf"));
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.ArchiveRecords.First(r => r.DataRecordId == 106).Preview = "BROKEN";
        }
    }

    [Fact]
    public void RecordArchive_OtherCredentials_AreNotAuthorized()
    {
        // Changing the shared access code makes the records service refuse the app's credentials;
        // the old code is restored in finally.
        var settings = _app.Data.RecordsService;
        var code = settings.ApiAccessCode;
        settings.ApiAccessCode = "another-code";
        try
        {
            // SignIn and Tap are used instead of OpenRecordArchive, because the archive page title
            // is never reached.
            _app.SignIn(BoardMember, BoardMemberPassword).Tap("Record Archive");

            Assert.Contains("The records service did not authorize this app.", _app.Screen);
        }
        finally
        {
            settings.ApiAccessCode = code;
        }
    }
}

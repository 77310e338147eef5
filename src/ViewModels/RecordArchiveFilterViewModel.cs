/*
 * Lets the user edit the archive's search filters on their own page and hands them back through a
 * callback. The view model edits copies, so the caller's items stay unchanged until Apply passes
 * the copies on; the cancel command clears every copy and applies that. A text item yields at most
 * one equality clause, a date item up to two range clauses, both built by the shared Clause helper
 * that quotes values.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PelraNor.Models;

namespace PelraNor.ViewModels
{
    /// <summary>
    /// Edits copies of the archive's filters: Apply hands them back, Reset hands them back
    /// cleared, Cancel (BackCommand) keeps the old ones.
    /// </summary>
    public class RecordArchiveFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Callback from the opener; it receives the edited list and keeps it.
        /// </summary>
        private readonly Action<List<RecordArchiveFilterItem>> _apply;

        public ObservableCollection<RecordArchiveFilterItem> Filters { get; }

        public ICommand ApplyFilterCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }

        public RecordArchiveFilterViewModel(IEnumerable<RecordArchiveFilterItem> filters, Action<List<RecordArchiveFilterItem>> apply)
        {
            _apply = apply;
            // Copies keep edits off the caller's items; a text item's copy still shares the same
            // Items list, which nothing here edits.
            Filters = new ObservableCollection<RecordArchiveFilterItem>(filters.Select(x => x.Copy()));
            ApplyFilterCommand = new Command(ApplyFilter, () => _canExecuteCommands);
            // CancelCommand runs ResetFilter, so it clears every filter and applies the empty set.
            CancelCommand = new Command(ResetFilter, () => _canExecuteCommands);
        }

        private void ApplyFilter()
        {
            // Leaves the page before invoking the callback; the archive's callback then replaces
            // its filters and reloads records.
            Back();
            _apply(Filters.ToList());
        }

        private void ResetFilter()
        {
            foreach (var filter in Filters)
                filter.Clear();
            ApplyFilter();
        }
    }

    /// <summary>
    /// One searchable field of the records service and the value the user chose for it.
    /// </summary>
    public abstract class RecordArchiveFilterItem : BindabbleBase
    {
        public string PropertyName { get; set; }
        public string DisplayName { get; set; }

        public abstract bool IsActive { get; }
        public abstract IEnumerable<string> Clauses();
        public abstract void Clear();
        public abstract RecordArchiveFilterItem Copy();

        public static RecordArchiveFilterItem Create(SearchRecord field)
        {
            // Only DataType Date gets a date-range item; any other type becomes a pick list of
            // Values split on semicolons with empty pieces dropped, so A;;B gives A and B, and
            // null Values gives an empty list.
            RecordArchiveFilterItem item = field.DataType == "Date"
                ? new RecordArchiveDateFilterItem()
                : new RecordArchiveTextFilterItem { Items = (field.Values ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).ToList() };
            item.PropertyName = field.PropertyName;
            item.DisplayName = field.DisplayName;
            return item;
        }

        /// <summary>
        /// One condition of the service's where string, e.g. DocumentType='Minutes'.
        /// </summary>
        public static string Clause(string name, string op, string value) => $"{name}{op}'{value.Replace("'", "''")}'";
    }

    public class RecordArchiveTextFilterItem : RecordArchiveFilterItem
    {
        private string _selectedItem;

        public List<string> Items { get; set; }

        public string SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public override bool IsActive => !string.IsNullOrEmpty(SelectedItem);
        /// <summary>
        /// With nothing selected there is no clause, so the item drops out of the AND-joined where
        /// string.
        /// </summary>
        public override IEnumerable<string> Clauses() => IsActive ? new[] { Clause(PropertyName, "=", SelectedItem) } : new string[0];
        public override void Clear() => SelectedItem = null;
        public override RecordArchiveFilterItem Copy() =>
            new RecordArchiveTextFilterItem { PropertyName = PropertyName, DisplayName = DisplayName, Items = Items, SelectedItem = SelectedItem };
    }

    public class RecordArchiveDateFilterItem : RecordArchiveFilterItem
    {
        private DateTime? _documentDateFrom;
        private DateTime? _documentDateTo;

        public DateTime CurrentDate => DateTime.Today;
        /// <summary>
        /// Mirrors DocumentDateFrom; its setter raises MinDateTo so bindings to the To bound's
        /// minimum follow the From date.
        /// </summary>
        public DateTime? MinDateTo => DocumentDateFrom;

        public DateTime? DocumentDateFrom
        {
            get => _documentDateFrom;
            set => SetProperty(ref _documentDateFrom, value, onChanged: () => OnPropertyChanged(nameof(MinDateTo)));
        }

        public DateTime? DocumentDateTo
        {
            get => _documentDateTo;
            set => SetProperty(ref _documentDateTo, value);
        }

        public override bool IsActive => DocumentDateFrom != null || DocumentDateTo != null;

        /// <summary>
        /// Each bound that is set adds an inclusive clause formatted yyyy-MM-dd; with both set the
        /// archive joins them with AND into a closed range, and with one set the other side stays
        /// open.
        /// </summary>
        public override IEnumerable<string> Clauses()
        {
            if (DocumentDateFrom != null)
                yield return Clause(PropertyName, ">=", DocumentDateFrom.Value.ToString("yyyy-MM-dd"));
            if (DocumentDateTo != null)
                yield return Clause(PropertyName, "<=", DocumentDateTo.Value.ToString("yyyy-MM-dd"));
        }

        public override RecordArchiveFilterItem Copy() =>
            new RecordArchiveDateFilterItem { PropertyName = PropertyName, DisplayName = DisplayName, DocumentDateFrom = DocumentDateFrom, DocumentDateTo = DocumentDateTo };

        public override void Clear()
        {
            DocumentDateFrom = null;
            DocumentDateTo = null;
        }
    }
}

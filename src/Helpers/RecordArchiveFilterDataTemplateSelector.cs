using PelraNor.ViewModels;

namespace PelraNor.Helpers;

/// <summary>
/// The record archive filter's rows: a date range for date fields, a value picker for the others.
/// </summary>
public class RecordArchiveFilterDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate TextTemplate { get; set; }
    public DataTemplate DateTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
        item is RecordArchiveDateFilterItem ? DateTemplate : TextTemplate;
}

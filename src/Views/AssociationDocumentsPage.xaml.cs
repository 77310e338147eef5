/*
 * Builds a two-level set of collapsible sections from the view model's DocTypesList: one outer
 * expander per document type, each holding one inner expander per year group that lists that
 * group's documents. The page listens for the view model's property changes and rebuilds every
 * section when DocTypesList is raised. A document click in an inner expander goes to the view
 * model's FileSelectCommand, and layout changes make the scroll view remeasure.
 */
using PelraNor.Controls;
using PelraNor.Converters;
using PelraNor.Data;
using PelraNor.ViewModels;
using static PelraNor.ViewModels.AssociationDocumentsViewModel;

namespace PelraNor.Views;

public partial class AssociationDocumentsPage : ContentPage
{
    AssociationDocumentsViewModel _vm;

    public AssociationDocumentsPage()
	{
		InitializeComponent();
        // Get ViewModel from Binding Context
        _vm = BindingContext as AssociationDocumentsViewModel;
        // Relies on InitializeComponent having set BindingContext to this view model; this
        // subscription is what triggers every rebuild.
        _vm.PropertyChanged += _vm_PropertyChanged;

    }
    private void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Changes to other properties do not rebuild the sections.
        if (e.PropertyName == "DocTypesList") FillDocumentsList();
    }
    private void FillDocumentsList()
    {
        // Each DocTypesList change replaces the sections shown.
        contentStack.Children.Clear();
        foreach (FirstLevelGroup docType in _vm.DocTypesList)
        {
            // number one parent control
            var itemOne = new PelraNor.Controls.ExpanderView();
            itemOne.Header = docType.GroupName;
            var itemTwoList = new List<PelraNor.Controls.ExpanderView>();
            foreach (DocumentsGroup documentsYear in docType.Groups)
            {
                // number two childs control
                var yearExpander = new PelraNor.Controls.ExpanderView(this.Resources["documentItemTemplate"] as ControlTemplate)
                {
                    Header = documentsYear.GroupName
                };
                yearExpander.Items = documentsYear.Documents;
                yearExpander.DocumentClicked += ExpanderYear_DocumentClicked;
                itemTwoList.Add(yearExpander);
            }
            itemOne.SubGroups = itemTwoList;
            contentStack.Children.Add(itemOne);
        }
        // Remeasures so the scroll view fits the new content height.
        scrollView?.InvalidateMeasure();
    }
    private void ExpanderYear_DocumentClicked(object sender, object e)
    {
        // Clicks carrying any other payload type do nothing.
        if (e is Models.AssociationDocumentItem item)
        {
            _vm.FileSelectCommand.Execute(item);
        }

    }

    private void StackLayout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (scrollView != null)
        {
            scrollView.InvalidateMeasure();
        }
    }
}

/*
 * Routes document taps to the view model's file-select command and re-measures the scroll view
 * when its stack layout changes.
 */
using PelraNor.Models;
using PelraNor.ViewModels;
using System.ComponentModel;

namespace PelraNor.Views;

public partial class DisclosureDocumentsPage : ContentPage {
    DisclosureDocumentsViewModel _vm;

    public DisclosureDocumentsPage() {
       
        InitializeComponent();
        // Read after InitializeComponent, which sets up the binding context.
        _vm = BindingContext as DisclosureDocumentsViewModel;
    }

    public void UpdateDocumentsStack() {


    }

    private void GroupControl_DocumentClicked(object sender, BindableLocalFile e) {

        _vm.FileSelectCommand.Execute(e);
    }

    void DocumentItem_Tapped(object sender, TappedEventArgs e) {
        // The tapped view's binding context is the file; other contexts are ignored.
        if ((sender as View).BindingContext is BindableLocalFile file)
            _vm.FileSelectCommand.Execute(file);
    }

    void StackLayout_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        // Guards the case where the handler runs before the named scroll view is assigned.
        if (scrollView != null) {
            ((IView)scrollView).InvalidateMeasure();
        }
    }

}

/*
 * Code-behind that takes its view model from the binding context and listens for its
 * list-page-switch event, pausing briefly when filtered residents exist.
 */
using PelraNor.Converters;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using PelraNor.Behaviours;
using PelraNor.ViewModels;
using PelraNor.Models;
using PelraNor.Controls;
using PelraNor.Localization;

namespace PelraNor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ResidentDirectoryPage : ContentPage
{
    ResidentDirectoryViewModels _vm;
	public ResidentDirectoryPage()
	{
		InitializeComponent();

        // The cast throws unless the binding context is a ResidentDirectoryViewModels instance
        // once InitializeComponent has run.
        _vm = (ResidentDirectoryViewModels)BindingContext;
        _vm.ListPageSwitched += _vm_ListPageSwitched;
    }

    private async void _vm_ListPageSwitched(object sender, EventArgs e)
    {
        // A null list lifts to null, and null > 0 is false, so the delay only runs for a non-empty
        // list.
        if (_vm.FilteredResidents?.Count > 0)
        {
            await Task.Delay(50);
        }
    }
}

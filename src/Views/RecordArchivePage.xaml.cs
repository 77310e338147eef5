/*
 * Code-behind that takes its view model from the binding context set in XAML and pauses briefly
 * whenever that model reports a list page switch with files present.
 */
using System;
using System.Threading.Tasks;
using PelraNor.ViewModels;
using Microsoft.Maui.Controls;


namespace PelraNor.Views
{
    public partial class RecordArchivePage : ContentPage
    {
        RecordArchiveViewModel _vm;
        public RecordArchivePage()
        {
            InitializeComponent();

            // InitializeComponent must run first so the binding context exists; the cast throws if
            // it is another type.
            _vm = (RecordArchiveViewModel)BindingContext;


            _vm.ListPageSwitched += _vm_ListPageSwitched;

        }

        private async   void _vm_ListPageSwitched(object sender, EventArgs e)
        {
            // Null Files makes the lifted comparison false, so null and empty both skip the delay.
            if (_vm.Files?.Count > 0)
            {


                    await Task.Delay(200);





            }
        }
    }
}

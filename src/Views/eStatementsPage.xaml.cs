using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class eStatementsPage : ContentPage
{
    public eStatementsPage()
    {
        InitializeComponent();

        // MyList is a dictionary (0 = paper, 1 = e-mail), which a Picker cannot take as its items.
        var vm = (eStatementsViewModel)BindingContext;
        void ShowChoices()
        {
            DeliveryPicker.ItemsSource = vm.MyList.OrderBy(item => item.Key).Select(item => item.Value).ToList();
            DeliveryPicker.SelectedIndex = vm.SelectedIndex;
        }
        ShowChoices();
        vm.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(vm.MyList))
                ShowChoices();
        };
    }
}

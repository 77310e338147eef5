using PelraNor.Models;
using PelraNor.ViewModels;
using Microsoft.Maui.Platform;

namespace PelraNor.Views;

public partial class RecordArchiveFilterPage : ContentPage
{
    /// <summary>
    /// Raises OnPropertyChanged on every set, so bindings pick up the new visibility.
    /// </summary>
    public bool IsImageVisible
    {
        get => _isImageVisible;
        set
        {
            _isImageVisible = value;
            OnPropertyChanged(nameof(IsImageVisible));
        }
    }
    /// <summary>
    /// Starts false, so the image stays hidden until the Loaded handler switches it on.
    /// </summary>
    private bool _isImageVisible = false;
    public RecordArchiveFilterPage(RecordArchiveFilterViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// Focuses the first child of the tapped image's parent StackLayout, so the image must sit in a
    /// StackLayout whose index 0 is the control to open.
    /// </summary>
    private void Image_Tapped(object sender, TappedEventArgs e)
    {
        ((sender as Image).Parent as StackLayout).Children[0].Focus();
    }

    /// <summary>
    /// Copies the picked date into NullableDate so the nullable value follows the selection.
    /// </summary>
    private void startDate_Selected(object sender, DateChangedEventArgs e)
    {
        (sender as Controls.NullableDatePicker).NullableDate = e.NewDate;
    }

    private void endDate_Selected(object sender, DateChangedEventArgs e)
    {
        (sender as Controls.NullableDatePicker).NullableDate = e.NewDate;
    }

    private async void RecordArchiveFilterPage_Name_Loaded(object sender, EventArgs e)
    {
        await Task.Delay(50); // Bez tego nie zdążył się załadować PickerArrowImage z zasobów, więc na wszelki wypadek dodałem opóźnienie
        IsImageVisible = true;
    }
}

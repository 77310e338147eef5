/*
 * Code-behind for a task details page that binds to its view model and keeps the main grid tall
 * enough for its stacked form controls. Size-change handlers for the selected-users label, the
 * note entry and the attachments stack each recompute the grid height from the controls' summed
 * heights. On Android the same resize runs again 200 ms after the page appears. A tap clears the
 * completion date, and a picked completion date is copied into the view model by hand.
 */
using System;
using PelraNor.ViewModels;
using PelraNor.Controls;
using PelraNor.Models;
using Microsoft.Maui.Devices;
using PelraNor.Behaviours;

namespace PelraNor.Views;

public partial class TaskDetailsPage : ContentPage
{
    public TaskDetailsPage(TaskDetailsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Half the page width minus 36, so a 400-wide page gives a 164-wide label.
        lblSelectedUsers.WidthRequest = Width / 2 - 36;
    }
    void SelectedUsersLabel_SizeChanged(object sender, EventArgs e)
    {
        FixPageSize();
    }
    double GetMainGridHeight()
    {
        return TitleEntry.Height + StartDateDatePicker.Height + DueDateDatePicker.Height
            + ReoccurrencesPicker.Height + SelectedUsersGrid.Height + CommunityBoardTaskTypePicker.Height
            + RequestedByEntry.Height + TaskDescriptionEditor.Height + PriorityPicker.Height
            + TaskStatusPicker.Height + CompletionDateDatePicker.Height + CommunityCommitteePicker.Height
            + NoteEntry.Height + BtnCancel.Height + stackAttchments.Height;
    }
    void NoteEntry_SizeChanged(object sender, EventArgs e)
    {
        FixPageSize();
    }
    /// <summary>
    /// Adds 130 of padding when the sum is large: a 700 sum off iOS gives 830. On iOS, sums of 600
    /// or less leave the previous HeightRequest in place. On other platforms, sums of 690 or less
    /// get a fixed 820.
    /// </summary>
    void FixPageSize()
    {
        double height = GetMainGridHeight();
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            if (height > 600)
                mainGrid.HeightRequest = height + 130;

        }
        else
        {
            if (height > 690)
                mainGrid.HeightRequest = height + 130;
            else
                mainGrid.HeightRequest = 820;
        }
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        if (DeviceInfo.Platform == DevicePlatform.Android )
        {
            // If there is a speed issue make the value smaller
            await System.Threading.Tasks.Task.Delay(200);
            FixPageSize();
        }

    }
    void StartDateDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
    }
    void stackAttchments_SizeChanged(object sender, EventArgs e)
    {
        FixPageSize();
    }
    void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        CompletionDateDatePicker.NullableDate = null;
    }
    void CompletionDateDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        (BindingContext as TaskDetailsViewModel).CompletionDate = CompletionDateDatePicker.NullableDate;
    }
}

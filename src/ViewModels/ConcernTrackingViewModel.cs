/*
 * Loads the user's form history for the community stored in PropertiesManager and shows it with
 * rows in alternating colours. The constructor starts the load without waiting for it. The flag
 * passed in picks maintenance history or compliance history.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The history of the user's compliance concerns, or maintenance requests, in the stored community.
/// </summary>
public class ConcernTrackingViewModel : BaseViewModel
{
    private ObservableCollection<ConcernHistoryItem> _historyList = new();

    public ObservableCollection<ConcernHistoryItem> HistoryList
    {
        get => _historyList;
        set => SetProperty(ref _historyList, value);
    }

    public ConcernTrackingViewModel(bool isMaintenance)
    {
        LoadHistory(isMaintenance);
    }

    private async void LoadHistory(bool isMaintenance)
    {
        // With no connection, the list stays empty and no busy indicator shows.
        if (!Conn) return;
        IsBusy = true;
        var community = PropertiesManager.GetValue<Community>("Community");
        var response = await new RestManager().GetFormsHistory(community, isMaintenance);
        if (response.IsSuccessStatusCode)
        {
            var items = JsonConvert.DeserializeObject<List<ConcernHistoryItem>>(await response.Content.ReadAsStringAsync());
            // Even rows get white and odd rows gray: row 0 is white, row 1 gray, row 2 white.
            for (int i = 0; i < items.Count; i++)
                items[i].BackgroundColor = i % 2 == 0 ? ColorsHelper.ListWhiteBackColor : ColorsHelper.ListGrayBackColor;
            // Replacing the whole collection raises a single HistoryList change for the binding.
            HistoryList = new ObservableCollection<ConcernHistoryItem>(items);
        }
        else
            await AlertMessageHelper.ShowAlert("", Localization.Resource.NoDataForUser, Localization.Resource.OK);
        IsBusy = false;
    }
}

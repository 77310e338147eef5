using System.Windows.Input;

namespace PelraNor.ViewModels;

/// <summary>
/// A web page shown inside the app: busy until the page has loaded.
/// </summary>
public class BrowserViewModel : BaseViewModel
{
    public BrowserViewModel(string uri)
    {
        Uri = uri;
        IsBusy = true;
        NavigatedCommand = new Command(() => IsBusy = false);
    }

    public string Uri { get; }

    public bool BackButtonIsVisible => true;

    public ICommand NavigatedCommand { get; protected set; }
}

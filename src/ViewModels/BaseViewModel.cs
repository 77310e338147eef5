/*
 * Base class for the screen view models. It holds the IsBusy flag, reports whether the device has
 * internet, and ties the header's back and menu commands to one shared _canExecuteCommands flag.
 * Derived classes set that flag and call ChangeCanExecute on each of their commands, because
 * setting the field alone does not refresh bound buttons.
 */
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;

namespace PelraNor.ViewModels;

/// <summary>
/// What every screen's view model shares: the busy flag, the connection state, the header's back
/// and menu commands, and the images and placeholder colours the pages bind.
/// </summary>
public class BaseViewModel : BindabbleBase
{
    /// <summary>
    /// Read by the can-execute checks of the commands built here and in the derived view models.
    /// </summary>
    protected bool _canExecuteCommands = true;

    bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// True only with full internet access; a constrained or local-only network counts as offline,
    /// and callers return early.
    /// </summary>
    public bool Conn => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

    public ICommand BackCommand { get; protected set; }
    public ICommand ShowMenuCommand { get; protected set; }

    public ImageSource PickerArrowImage => ImagesCache.PickerArrowImage;
    /// <summary>
    /// Each read calls ImagesCache again with the resource name.
    /// </summary>
    public ImageSource ArrowLeft => ImagesCache.GetImageFromResource("arrowleft.png");
    public ImageSource ArrowRight => ImagesCache.GetImageFromResource("arrowright.png");
    public ImageSource SearchImage => ImagesCache.GetImageFromResource("search.png");
    public ImageSource ClearImage => ImagesCache.GetImageFromResource("clear.png");
    public ImageSource ImagePlus => ImagesCache.GetImageFromResource("imageplus.png");
    public ImageSource ImagePicture => ImagesCache.GetImageFromResource("imagepicture.png");
    public ImageSource ImageCamera => ImagesCache.GetImageFromResource("imagecamera.png");
    public ImageSource ImageClose => ImagesCache.GetImageFromResource("close.png");
    public ImageSource EditImage => ImagesCache.GetImageFromResource("edit.png");
    public ImageSource WalletImage => ImagesCache.GetImageFromResource("wallet.png");

    public string EmailPlaceholderColor => "Gray";
    public string PhonePlaceholderColor => "Gray";

    public BaseViewModel()
    {
        BackCommand = new Command(Back, () => _canExecuteCommands);
        ShowMenuCommand = new Command(ShowMenu, () => _canExecuteCommands);
    }

    protected void Back()
    {
        NavigationManager.NavigateBack();
    }

    void ShowMenu()
    {
        // The menu opens only when the main page is a FlyoutPage; otherwise the command does
        // nothing.
        if (Application.Current.MainPage is FlyoutPage master)
            master.IsPresented = true;
    }
}

using System.Windows.Input;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>An image shown full screen; closing goes back to the page that opened it.</summary>
public class DisplayImageViewModel : BaseViewModel
{
    public LocalImage Image { get; }

    public ICommand CloseImageCommand { get; }

    public DisplayImageViewModel(LocalImage image)
    {
        Image = image;
        CloseImageCommand = new Command(Back);
    }
}

/*
 * Sets the start page's title background image, logo bounds and button stack from orientation and
 * device idiom. Orientation is recomputed on each size allocation. A change to the view model's
 * StartPageButtonsIsVisible re-runs the same layout pass. Both paths go through SetVisisbility,
 * which reads the last stored _isPortrait together with that flag.
 */
using PelraNor.Localization;
using PelraNor.ViewModels;
using PelraNor.Helpers;
using Microsoft.Maui.Devices;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PelraNor.Views;

public partial class StartPage : ContentPage
{
    UserViewModel _vm;
    /// <summary>
    /// The four title images are fetched once per page instance, when its fields are initialized,
    /// and then only reassigned on each layout pass.
    /// </summary>
    Microsoft.Maui.Controls.ImageSource imgVP = ImagesCache.GetImageFromResource("PelraNor.Images.titleverticalphone.png");
    Microsoft.Maui.Controls.ImageSource imgVT = ImagesCache.GetImageFromResource("PelraNor.Images.titleverticaltablet.png");
    Microsoft.Maui.Controls.ImageSource imgHP = ImagesCache.GetImageFromResource("PelraNor.Images.titlehorizontalphone.png");
    Microsoft.Maui.Controls.ImageSource imgHT = ImagesCache.GetImageFromResource("PelraNor.Images.titlehorizontaltablet.png");
    
    
    public StartPage(UserViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
        _vm.PropertyChanged += _vm_PropertyChanged;
        // Starts in the portrait state to match the default of _isPortrait; the first
        // OnSizeAllocated call corrects this and also hides the stack if the flag is false.
        StackVerticalPhone.IsVisible = true;
        StackHorizontalPhone.IsVisible = false;
    }

    private void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Matches by string, so renaming the view model property would silently stop these
        // updates; other property changes are ignored.
        if (e.PropertyName == "StartPageButtonsIsVisible")
        {
            SetVisisbility();
        }
    }

    /// <summary>
    /// Defaults to portrait so that a flag change arriving before the first size allocation still
    /// has an orientation to lay out.
    /// </summary>
    bool _isPortrait = true;
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // A square size counts as landscape: 800 by 800 fails width < height and sets _isPortrait
        // to false.
        if (width < height)
        {
            // Portrait
            _isPortrait = true;
        }
        else
        {
            // Landscape
            _isPortrait = false;
        }
        SetVisisbility();
    }

    /// <summary>
    /// Portrait can only show StackVerticalPhone and landscape only StackHorizontalPhone; when the
    /// flag is false, both stacks are hidden whatever the orientation or idiom.
    /// </summary>
    private void SetVisisbility()
    {
        if (_isPortrait)
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                BackgroundImg.Source = imgVT;
                // Tablet portrait differs from phone portrait only in the height argument, .35
                // instead of .25.
                AbsoluteLayout.SetLayoutBounds((IView)LogoImg, new Rect(.5, .04, 1, .35));
                if (_vm.StartPageButtonsIsVisible)
                {
                    StackVerticalPhone.IsVisible = true;
                    StackHorizontalPhone.IsVisible = false;
                }
                else
                {
                    StackVerticalPhone.IsVisible = false;
                    StackHorizontalPhone.IsVisible = false;
                }
            }
            else
            {
                BackgroundImg.Source = imgVP;
                AbsoluteLayout.SetLayoutBounds((IView)LogoImg,
                    new Rect(.5, .04, 1, .25));
                if (_vm.StartPageButtonsIsVisible)
                {
                    StackVerticalPhone.IsVisible = true;
                    StackHorizontalPhone.IsVisible = false;
                }
                else
                {
                    StackVerticalPhone.IsVisible = false;
                    StackHorizontalPhone.IsVisible = false;
                }
            }
        }
        else
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                BackgroundImg.Source = imgHT;
                // In landscape the tablet value is smaller than the phone's, .3 against .4, the
                // reverse of portrait.
                AbsoluteLayout.SetLayoutBounds((IView)LogoImg, new Rect(.5, .035, 1, .3));
                if (_vm.StartPageButtonsIsVisible)
                {
                    StackVerticalPhone.IsVisible = false;
                    StackHorizontalPhone.IsVisible = true;
                }
                else
                {
                    StackVerticalPhone.IsVisible = false;
                    StackHorizontalPhone.IsVisible = false;
                }
            }
            else
            {
                BackgroundImg.Source = imgHP;
                AbsoluteLayout.SetLayoutBounds((IView)LogoImg, new Rect(.5, .03, 1, .4));
                if (_vm.StartPageButtonsIsVisible)
                {
                    StackVerticalPhone.IsVisible = false;
                    StackHorizontalPhone.IsVisible = true;
                }
                else
                {
                    StackVerticalPhone.IsVisible = false;
                    StackHorizontalPhone.IsVisible = false;
                }
            }
        }
    }
}

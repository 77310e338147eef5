/*
 * Backs a page that previews either a collection of images or a single image, lets the user turn
 * an image in quarter steps, writes the turn into the image bytes, and opens it full-screen. The
 * collection constructor sets IsManyImages, while the single-image constructor also stores a
 * callback and an index that SaveRotation reports back to. The rotate commands only change
 * RotationDegree; the bytes are rotated by MediaService.RotateImage only on save or on open. All
 * four commands share the _canExecuteCommands flag, which CanExecuteCommands turns off during
 * setup and back on afterwards.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Services;
using PelraNor.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ZXing.Aztec.Internal;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Color = Microsoft.Maui.Graphics.Color;
using System;
using Microsoft.Maui.Controls.Shapes;
using PelraNor.Models;
using Button = Microsoft.Maui.Controls.Button;
using Grid = Microsoft.Maui.Controls.Grid;
using System.IO;
using Path = System.IO.Path;

namespace PelraNor.ViewModels
{
    public class ImagePreviewViewModel : BaseViewModel
    {
        private ObservableCollection<LocalImage> _images;
        private string _title;
        /// <summary>
        /// Set only by the single-image constructor; it receives the rotated image and _fileNdx. In
        /// collection mode it stays null, so saving just goes back.
        /// </summary>
        private Action<LocalImage, int> _updateImageAction;
        /// <summary>
        /// Handed back to the callback with the image, so the owner can tell which of its images
        /// was replaced.
        /// </summary>
        private int _fileNdx = 0;

        public bool IsManyImages { get; set; } = false;

        public ImagePreviewViewModel(string title, ObservableCollection<LocalImage> images)
        {
            // When Conn is false nothing is set up, and all four commands stay null.
            if (Conn)
            {
                RotateAntiClockwiseCommand = new Command<LocalImage>(RotateAntiClockwise, (x) => _canExecuteCommands);
                RotateClockwiseCommand = new Command<LocalImage>(RotateClockwise, (x) => _canExecuteCommands);
                SaveRotationCommand = new Command(SaveRotation, () => _canExecuteCommands);
                FileOpenCommand = new Command<LocalImage>(Open, (x) => _canExecuteCommands);

                // The commands must already exist here, because CanExecuteCommands casts each one
                // and calls ChangeCanExecute on it.
                CanExecuteCommands(false);
                IsBusy = true;
                Title = title;
                Images = images;
                IsManyImages = true;
                IsBusy = false;
                CanExecuteCommands(true);
            }
        }

        public ImagePreviewViewModel(string title, LocalImage image, Action<LocalImage, int> updateImageAction, int ndx)
        {
            if (Conn)
            {
                RotateAntiClockwiseCommand = new Command<LocalImage>(RotateAntiClockwise, (x) => _canExecuteCommands);
                RotateClockwiseCommand = new Command<LocalImage>(RotateClockwise, (x) => _canExecuteCommands);
                SaveRotationCommand = new Command(SaveRotation, () => _canExecuteCommands);
                FileOpenCommand = new Command<LocalImage>(Open, (x) => _canExecuteCommands);

                CanExecuteCommands(false);
                IsBusy = true;
                Title = title;
                // Image raises no change notification, so it is set only here, before the page
                // binds to it.
                Image = image;
                _fileNdx = ndx;
                _updateImageAction = updateImageAction;

                IsBusy = false;
                CanExecuteCommands(true);
            }
        }

        private void SaveRotation()
        {
            if (_updateImageAction != null)
            {
                LocalImage updatedImage = Image;
                // A degree of 0 means no turn is pending, so the owner is not called and the page
                // still closes below.
                if(updatedImage.RotationDegree > 0)
                {
                    // Any extension other than ".png", in any letter case, counts as JPEG. For
                    // example "scan.PNG" gives false, while "scan.heic" or a title with no
                    // extension gives true.
                    bool isJpg = Path.GetExtension(Title).ToLower() != ".png";
                    byte[] rotatedFile = MediaService.RotateImage(updatedImage.FileData, updatedImage.RotationDegree, isJpg);
                    // The same LocalImage is changed in place before the owner gets it, so every
                    // holder of this object sees the rotated bytes, no longer to be turned.
                    updatedImage.FileData = rotatedFile;
                    updatedImage.RotationDegree = 0;
                    _updateImageAction.Invoke(updatedImage, _fileNdx);
                }
                
            }

            // Runs on every path, so saving always leaves the page, whether or not anything was
            // rotated.
            BackCommand.Execute(null);
        }

        public ICommand RotateAntiClockwiseCommand { get; protected set; }
        public ICommand RotateClockwiseCommand { get; protected set; }
        public ICommand FileOpenCommand { get; protected set; }
        public ICommand SaveRotationCommand { get; protected set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ObservableCollection<LocalImage> Images
        {
            get => _images;
            set
            {
                _images = value;
                OnPropertyChanged(nameof(Images));
            }
        }

        public LocalImage Image { get; set; }

        public LocalImage CurrentImageInCaousel { get; set; }

        public ImageSource ImageRotateClock
        {
            get => ImagesCache.RotateClockImage;
        }

        public ImageSource ImageRotateAntiClock
        {
            get => ImagesCache.RotateAntiClockImage;
        }

        public ImageSource ImageExpand
        {
            get => ImagesCache.ExpandPictureImage;
        }

        private void RotateAntiClockwise(LocalImage image)
        {
            // Steps back one quarter turn, snapping to the quarter below: 135 gives 90, 90 gives
            // 0, 360 gives 270 and 0 wraps to 270. Negative values and values above 360 are left
            // unchanged.
            if (image.RotationDegree > 0 && image.RotationDegree <= 90) image.RotationDegree = 0;
            else  if (image.RotationDegree > 90 && image.RotationDegree <= 180) image.RotationDegree = 90;
            else  if (image.RotationDegree > 180 && image.RotationDegree <= 270) image.RotationDegree = 180;
            else  if (image.RotationDegree > 270 && image.RotationDegree <= 360) image.RotationDegree = 270;
            else if(image.RotationDegree == 0) image.RotationDegree = 270;
        }

        private void RotateClockwise(LocalImage image)
        {
            // Steps forward to the next quarter: 0 or 45 gives 90, and 270 wraps to 0. Values of
            // 360 or more and negative values are left unchanged.
            if (image.RotationDegree >= 0 && image.RotationDegree < 90) image.RotationDegree = 90;
            else if (image.RotationDegree >= 90 && image.RotationDegree < 180) image.RotationDegree = 180;
            else if (image.RotationDegree >= 180 && image.RotationDegree < 270) image.RotationDegree = 270;
            else if (image.RotationDegree >= 270 && image.RotationDegree < 360) image.RotationDegree = 0;
        }

        private void Open(LocalImage img)
        {
            LocalImage image;
            // A rotated image is copied into a new LocalImage with rotated bytes and a degree of
            // 0. The full-screen page then shows it upright, while the source keeps its original
            // bytes and pending angle.
            if (img.RotationDegree > 0)
            {
                image = new LocalImage
                {
                    RotationDegree = 0,
                };
                bool isJpg = Path.GetExtension(Title).ToLower() != ".png";
                byte[] rotatedFile = MediaService.RotateImage(img.FileData, img.RotationDegree, isJpg);
                image.FileData = rotatedFile;
                // The factory wraps the same rotated array in a new MemoryStream each time it is
                // called.
                image.ImageSource = ImageSource.FromStream(() => new MemoryStream(rotatedFile));
            }
            else
            {
                image = img;
            }

            if(Conn) NavigationManager.NavigateTo(new NavigationPage(new DisplayImagePage(new DisplayImageViewModel(image))));
        }

        private void CanExecuteCommands(bool value)
        {
            // BackCommand and the four commands must each be a non-null Command for these casts to
            // work.
            _canExecuteCommands = value;
            ((Command)RotateAntiClockwiseCommand).ChangeCanExecute();
            ((Command)RotateClockwiseCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
            ((Command)SaveRotationCommand).ChangeCanExecute();
            ((Command)FileOpenCommand).ChangeCanExecute();
        }


    }
}

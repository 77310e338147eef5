using System.IO;
using System.Linq;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using Microsoft.Maui.Devices;
#if ANDROID
using Android.Content;
using Android.Provider;
#endif

namespace PelraNor.ViewModels
{
    public class FormBaseViewModel : BaseViewModel
    {
        public ObservableCollection<LocalFile> Files { get; set; } = new();
        public ObservableCollection<LocalFile> PlotPlans { get; set; } = new();
        public ObservableCollection<LocalFile> ColorFiles { get; set; } = new();

        public ICommand FileAddCommand { get; protected set; }
        public ICommand FileRemoveCommand { get; protected set; }
        public ICommand OpenAttachmentCommand { get; protected set; }
        public ICommand PickPhotoCommand { get; protected set; }
        public ICommand TakePhotoCommand { get; protected set; }

        public bool PickImageVisibility { get; set; }

        private bool _isHistoryCommandVisible = false;
        public bool IsHistoryCommandVisible
        {
            get => _isHistoryCommandVisible;
            set => SetProperty(ref _isHistoryCommandVisible, value);
        }

        protected ObservableCollection<LocalFile> FilesListToUpdate { get; set; }

        public FormBaseViewModel()
        {
            PickImageVisibility = DeviceInfo.Platform == DevicePlatform.iOS;
            FileAddCommand = new Command(() => AddAttachment(Files, AttachmentsHelper.GetFileForAttachment), () => _canExecuteCommands);
            PickPhotoCommand = new Command(() => AddAttachment(Files, AttachmentsHelper.PickPhotoForAttachment), () => _canExecuteCommands);
            TakePhotoCommand = new Command(() => AddAttachment(Files, AttachmentsHelper.TakePhotoForAttachment), () => _canExecuteCommands);
            FileRemoveCommand = new Command<LocalFile>(file => Files.Remove(file), _ => _canExecuteCommands);
            OpenAttachmentCommand = new Command<LocalFile>(file => OpenAttachment(Files, file), _ => _canExecuteCommands);
        }

        /// <summary>Adds the picked file to the list, up to Constants.MaxAttachedFilesCount; nothing when the pick gave none.</summary>
        protected async void AddAttachment(ObservableCollection<LocalFile> list, Func<Task<LocalFile>> pick)
        {
            if (list.Count >= Constants.MaxAttachedFilesCount)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, Resource.AttachFileError, Resource.OK);
                return;
            }
            var file = await pick();
            if (file?.Data == null || file.Data.Length == 0)
                return;
            file.ImageInternal ??= ImagesCache.FileImage;
            list.Add(file);
        }

        /// <summary>Images open in the preview, whose rotation comes back through UpdateLocalFile; other files open outside the app.</summary>
        protected async void OpenAttachment(ObservableCollection<LocalFile> list, LocalFile file)
        {
            if (file.Type == FileTypes.Internal)
            {
                FilesListToUpdate = list;
                var image = new LocalImage { ImageSource = file.ImageInternal, FileData = file.Data, RotationDegree = 0 };
                await NavigationManager.NavigateTo(new NavigationPage(new ImagePreviewPage(new ImagePreviewViewModel(file.Name, image, UpdateLocalFile, list.IndexOf(file)))));
            }
            else
                await FileManagerHelper.SaveAndOpen(file.Name, file.Data);
        }

        /// <summary>The files picked on this device (a task's files already on the server have no data here).</summary>
        protected static List<Attachment> ToAttachments(IEnumerable<LocalFile> files) =>
            files.Where(f => f.Data != null).Select(f => new Attachment { Name = f.Name, Data = f.Data }).ToList();

        protected void UpdateLocalFile(LocalImage image, int ndx)
        {
            if (FilesListToUpdate != null && FilesListToUpdate.Count > ndx)
            {
                var file = FilesListToUpdate[ndx];
                file.Data = image.FileData;
                file.ImageInternal = ImageSource.FromStream(() => new MemoryStream(file.Data));

                var files = FilesListToUpdate.ToList();
                FilesListToUpdate.Clear();
                foreach (var i in files) FilesListToUpdate.Add(i);
            }
        }
    }
}

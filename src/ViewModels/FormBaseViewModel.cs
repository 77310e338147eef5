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
        }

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

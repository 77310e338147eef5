/*
 * Keeps an attachment list for another screen and hands it back through a callback. Files come
 * from a file picker, the photo library or the camera; each source checks
 * Constants.MaxAttachedFilesCount first and skips picks with no data. Removal works only on an
 * editable list and only for files marked CanBeDeleted. Selecting a file opens it: images go to a
 * preview page whose edits are written back through UpdateLocalFile, and other files are saved and
 * opened by FileManagerHelper. Submit passes the list to the callback and navigates back, while
 * Cancel calls the callback only for an empty list. One _canExecuteCommands flag gates every
 * command.
 */
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Constants = PelraNor.Data.Constants;

namespace PelraNor.ViewModels;

public class FilesListViewModel : BaseViewModel
{
	private bool _canEdit;

	private bool _pickImageVisibility;

	private ObservableCollection<LocalFile> _files;

	private LocalFile _selectedFile;

	/// <summary>
	/// Copy of Files taken when an image preview opens; UpdateLocalFile rebuilds Files from it.
	/// </summary>
	private List<LocalFile> _tmpFiles;

	public ICommand FileAddCommand { get; protected set; }

	public ICommand FileRemoveCommand { get; protected set; }

	public ICommand CancelCommand { get; protected set; }

	public ICommand SubmitCommand { get; protected set; }

	public ICommand PickPhotoCommand { get; protected set; }

	public ICommand TakePhotoCommand { get; protected set; }

	/// <summary>
	/// Set by the creator; it receives this view model's own Files collection.
	/// </summary>
	private event RefreshFilesListEventHandler _refreshFilesListEventHandler;

	public FilesListViewModel(ObservableCollection<LocalFile> files, RefreshFilesListEventHandler refreshFilesListEventHandler, bool canEdit)
	{
		FileAddCommand = new Command(FileAdd, new Func<bool>(() => _canExecuteCommands));
		FileRemoveCommand = new Command<LocalFile>(FileRemove, (LocalFile x) => _canExecuteCommands);
		CancelCommand = new Command(Cancel, new Func<bool>(() => _canExecuteCommands));
		SubmitCommand = new Command(Submit, new Func<bool>(() => _canExecuteCommands));
		PickPhotoCommand = new Command(PickPhoto, new Func<bool>(() => _canExecuteCommands));
		TakePhotoCommand = new Command(TakePhoto, new Func<bool>(() => _canExecuteCommands));
		// A null list becomes an empty one, so the Files.Count checks below never meet null.
		Files = files ?? new ObservableCollection<LocalFile>();
		_refreshFilesListEventHandler = refreshFilesListEventHandler;
		CanEdit = canEdit;

		// On Android the pick-image control stays hidden even for an editable list; elsewhere it
		// follows canEdit.
		if (DeviceInfo.Platform == DevicePlatform.Android)
		{
			PickImageVisibility = false;
		}
		else
		{
            PickImageVisibility = canEdit;
        }
	}

	public ObservableCollection<LocalFile> Files
	{
		get
		{
			return _files;
		}
		set
		{
			_files = value;
			OnPropertyChanged("Files");
		}
	}

	public LocalFile SelectedFile
	{
		get
		{
			return _selectedFile;
		}
		// There is no equality guard, so every assignment, null included, calls FileOpen.
		// UpdateLocalFile clears the field directly to avoid that.
		set
		{
			_selectedFile = value;
			OnPropertyChanged("SelectedFile");
			FileOpen(value);
		}
	}

	public bool CanEdit
	{
		get
		{
			return _canEdit;
		}
		set
		{
			_canEdit = value;
			OnPropertyChanged("CanEdit");
		}
	}

    public bool PickImageVisibility
    {
        get
        {
            return _pickImageVisibility;
        }
        set
        {
            _pickImageVisibility = value;
            OnPropertyChanged("PickImageVisibility");
        }
    }

	private async void FileAdd()
	{
		if (Conn)
		{
			CanExecuteCommands(false);
			IsBusy = true;
			// The limit is checked before picking. For example, with Files.Count equal to the
			// maximum, the alert shows and the commands come back on.
			if (Files.Count >= Constants.MaxAttachedFilesCount)
			{
				await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.AttachFileError, Localization.Resource.OK);
				IsBusy = false;
				CanExecuteCommands(true);
				return;
			}
			LocalFile pickedFile = await AttachmentsHelper.GetFileForAttachment();

			// A cancelled, refused or empty pick gives no file or no data and adds nothing.
			if (pickedFile?.Data != null && pickedFile.Data.Length != 0)
			{
				LocalFile localFile = new LocalFile
				{
					FullPath = pickedFile.FullPath,
					Data = pickedFile.Data,
				};
				Files.Add(localFile);
			}
			IsBusy = false;
			CanExecuteCommands(true);
		}
	}

	private async void FileRemove(LocalFile file)
	{
		// On a read-only list the command does nothing, not even the alert.
		if(CanEdit)
		{
            if (file == null)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.PleaseChooseAFile, Localization.Resource.OK);
            }
            else
            {
                if (file.CanBeDeleted)
                    Files.Remove(file);
                else
                {
                    await AlertMessageHelper.ShowAlert(string.Empty, "You cannot delete existing attachments in a task. Only attachments you add can be deleted.", Localization.Resource.OK);
                }
            }
        }
	}

	private async void FileOpen(LocalFile file)
	{
        if (Conn)
        {
            if(file == null)
			{
                await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.PleaseChooseAFile, Localization.Resource.OK);
            }
            else
			{
                CanExecuteCommands(false);
                IsBusy = true;

                // The extension is lowercased, so "IMG.JPG" opens in the preview; ".pdf" or
                // anything else goes to SaveAndOpen.
                if (Path.GetExtension(file.FullPath).ToLower() == ".jpeg" ||
                    Path.GetExtension(file.FullPath).ToLower() == ".jpg" ||
                    Path.GetExtension(file.FullPath).ToLower() == ".png")
                {
                    var images = new ObservableCollection<LocalImage>
                    {
                        new()
                        {
                            ImageSource = ImageSource.FromStream(() => new MemoryStream(file.Data)),
                            RotationDegree = 0,
                            FileData = file.Data
                        }
                    };

                    // The copy holds the same LocalFile objects, so edits made through it reach
                    // the files the list shows.
                    _tmpFiles = Files.ToList();

                    // The preview callback ignores the index and matches the file by name.
                    NavigationManager.NavigateTo(new NavigationPage(new ImagePreviewPage(new ImagePreviewViewModel(file.Name, images[0], (image, ndx) => UpdateLocalFile(image, file.Name), 0))));
                }
                else
                {
                    await FileManagerHelper.SaveAndOpen(Path.GetFileName(file.FullPath), file.Data);
                }
                IsBusy = false;
                CanExecuteCommands(true);
			}
        }
	}

	private void UpdateLocalFile(LocalImage image, string fileName)
	{
		if (_tmpFiles != null)
		{
			// If several files share a name, only the first one in the copy is updated.
			LocalFile file = _tmpFiles.FirstOrDefault(it => it.Name == fileName);
            file.Data = image.FileData;
            file.ImageInternal = ImageSource.FromStream(() => new MemoryStream(file.Data));

            // Clearing and re-adding raises collection changes so the list redraws with the edited
            // image.
            Files.Clear();

            _selectedFile = null;

			foreach (var tmpFile in _tmpFiles)
				Files.Add(tmpFile);
        }
	}

	private void Cancel()
	{
		if(Conn)
		{
            CanExecuteCommands(false);
            IsBusy = true;
            // An empty list is reported so the caller can clear its attachments. The callback is
            // skipped for a non-empty list, and navigation back happens in both cases.
            if (Files.Count == 0)
            {
                _refreshFilesListEventHandler?.Invoke(Files);
            }
            NavigationManager.NavigateBack();
            IsBusy = false;
            CanExecuteCommands(true);
        }
	}

	private async void Submit()
	{
		if (Conn)
		{
			CanExecuteCommands(false);
			IsBusy = true;
			await Task.Delay(100);
            try
            {
                // An empty list is refused with the NoFiles alert and the page stays open.
                if (Files.Count == 0)
                    await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.NoFiles, Localization.Resource.OK);
                else
                {
                    _refreshFilesListEventHandler?.Invoke(Files);
                    NavigationManager.NavigateBack();
                }
            }
            catch
            {
                // Any exception still leaves the page, but without calling the callback.
                NavigationManager.NavigateBack();
            }
            IsBusy = false;
            CanExecuteCommands(true);
		}
	}

    private async void PickPhoto()
    {
		if (Conn)
		{
			CanExecuteCommands(false);
			IsBusy = true;
			if (Files.Count >= Constants.MaxAttachedFilesCount)
			{
				await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.AttachFileError, Localization.Resource.OK);
				IsBusy = false;
				CanExecuteCommands(true);
				return;
			}
			LocalFile pickedFile = await AttachmentsHelper.PickPhotoForAttachment();

			
			// Same check as in FileAdd. Photos also keep their preview image and are marked
			// FileTypes.Internal.
			if (pickedFile?.Data != null && pickedFile.Data.Length != 0)
			{
				LocalFile localFile = new LocalFile
				{
					FullPath = pickedFile.FullPath,
					Data = pickedFile.Data,
					Type = FileTypes.Internal,
					ImageInternal = pickedFile.ImageInternal
				};
				Files.Add(localFile);
			}
			IsBusy = false;
			CanExecuteCommands(true);
		}
	}

    private async void TakePhoto()
    {
        if (Conn)
        {
            CanExecuteCommands(false);
            IsBusy = true;
            if (Files.Count >= Constants.MaxAttachedFilesCount)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.AttachFileError, Localization.Resource.OK);
                IsBusy = false;
                CanExecuteCommands(true);
                return;
            }
            LocalFile pickedFile = await AttachmentsHelper.TakePhotoForAttachment();


            // Same rule as for picked photos.
            if (pickedFile?.Data != null && pickedFile.Data.Length != 0)
            {
                LocalFile localFile = new LocalFile
                {
                    FullPath = pickedFile.FullPath,
                    Data = pickedFile.Data,
                    Type = FileTypes.Internal,
                    ImageInternal = pickedFile.ImageInternal
                };
                Files.Add(localFile);
            }
            IsBusy = false;
            CanExecuteCommands(true);
        }
    }

    private void CanExecuteCommands(bool value)
	{
		_canExecuteCommands = value;
		((Command)FileAddCommand).ChangeCanExecute();
		((Command)FileRemoveCommand).ChangeCanExecute();
		((Command)CancelCommand).ChangeCanExecute();
		((Command)SubmitCommand).ChangeCanExecute();
        ((Command)PickPhotoCommand).ChangeCanExecute();
        ((Command)TakePhotoCommand).ChangeCanExecute();
    }

	/// <summary>
	/// The callback type; it receives the Files collection itself, not a copy.
	/// </summary>
	public delegate void RefreshFilesListEventHandler(ObservableCollection<LocalFile> files);
}

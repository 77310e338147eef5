// Stand-in for the phone's OS services (MAUI Essentials), installed the way a platform head would.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace PelraNor.Device;

/// <summary>Installs the phone's services into MAUI's static entry points (their internal setters).</summary>
static class PhoneServices
{
    public static void Install(Phone phone, UiThread ui)
    {
        DispatcherProvider.SetCurrent(ui);
        // The phone's locale: US English (amounts as "$1,234.50").
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
        SetStatic(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => ui.IsCurrent), new Action<Action>(a => ui.Dispatch(a)));
        SetStatic(typeof(Preferences), "SetDefault", new JsonFile(Path.Combine(phone.DataDir, "preferences.json")));
        // Secure storage goes to a plain JSON file, the same kind used for preferences, whereas
        // MAUI's SecureStorage encrypts its values with the platform's key store.
        SetStatic(typeof(SecureStorage), "SetDefault", new JsonFile(Path.Combine(phone.DataDir, "securestorage.json")));
        SetStatic(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(phone.DataDir));
        SetStatic(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
        SetStatic(typeof(AppInfo), "SetCurrent", new PhoneAppInfo(phone));
        SetStatic(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
        var opener = new Opener(phone);
        foreach (var type in new[] { typeof(Launcher), typeof(Browser), typeof(Email), typeof(Map), typeof(PhoneDialer), typeof(WebAuthenticator) })
            SetStatic(type, "SetDefault", opener);
        var pickers = new FilePickers(phone);
        SetStatic(typeof(FilePicker), "SetDefault", pickers);
        SetStatic(typeof(MediaPicker), "SetDefault", pickers);
        // Device.GetNamedSize (FontSize="Medium" in XAML) asks the DependencyService for this.
#pragma warning disable CS0612, CS0618
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedSizes());
        var biometrics = new Biometrics();
        DependencyService.RegisterSingleton<PelraNor.Services.IFingerprintService>(biometrics);
        DependencyService.RegisterSingleton<PelraNor.Services.INotificationSettingsService>(biometrics);
    }

    sealed class NamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Header => 46,
            _ => 14,
        };
    }
#pragma warning restore CS0612, CS0618

    /// <summary>The fingerprint check always passes; the app's notifications are allowed.</summary>
    sealed class Biometrics : PelraNor.Services.IFingerprintService, PelraNor.Services.INotificationSettingsService
    {
        public Task<bool> AuthenticateAsync(string reason) => Task.FromResult(true);
        public bool AreNotificationsEnabled => true;
    }

    static void SetStatic(Type type, string method, params object[] args) =>
        (type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method)).Invoke(null, args);

    /// <summary>Preferences and secure storage: string values in a JSON file, by shared name ("" for none) then key.</summary>
    sealed class JsonFile : IPreferences, ISecureStorage
    {
        readonly string _path;
        readonly Dictionary<string, Dictionary<string, string>> _data;

        public JsonFile(string path)
        {
            _path = path;
            _data = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) : new();
        }

        string Read(string shared, string key)
        {
            lock (_data)
                return _data.GetValueOrDefault(shared ?? "")?.GetValueOrDefault(key);
        }

        bool Write(string shared, string key, string value)
        {
            lock (_data)
            {
                var values = _data.TryGetValue(shared ?? "", out var found) ? found : _data[shared ?? ""] = new();
                var had = value == null ? values.Remove(key) : !values.TryAdd(key, value);
                if (value != null)
                    values[key] = value;
                Save();
                return had;
            }
        }

        void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(_data, new JsonSerializerOptions { WriteIndented = true }));

        public bool ContainsKey(string key, string sharedName) => Read(sharedName, key) != null;
        public void Remove(string key, string sharedName) => Write(sharedName, key, null);

        public void Clear(string sharedName)
        {
            lock (_data)
            {
                _data.Remove(sharedName ?? "");
                Save();
            }
        }

        public void Set<T>(string key, T value, string sharedName) => Write(sharedName, key, value switch
        {
            null => null,
            DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("O", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        });

        /// <summary>
        /// MAUI's Preferences throws NotSupportedException for types outside its supported list;
        /// here, any type that Convert.ChangeType can produce from the stored text is read.
        /// </summary>
        public T Get<T>(string key, T defaultValue, string sharedName)
        {
            var text = Read(sharedName, key);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return text == null ? defaultValue
                : type == typeof(DateTime) ? (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : type == typeof(DateTimeOffset) ? (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        public Task<string> GetAsync(string key) => Task.FromResult(Read(null, key));
        public Task SetAsync(string key, string value) => Task.FromResult(Write(null, key, value ?? throw new ArgumentNullException(nameof(value))));
        public bool Remove(string key) => Write(null, key, null);
        public void RemoveAll() => Clear(null);
    }

    sealed class PhoneFileSystem(string dataDir) : IFileSystem
    {
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDir, "files")).FullName;

        // The app package's files are those copied beside the program.
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// Always reports Wi-Fi with internet access and never raises ConnectivityChanged, unlike
    /// MAUI's Connectivity, which follows the device's network.
    /// </summary>
    sealed class PhoneConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    sealed class PhoneAppInfo(Phone phone) : IAppInfo
    {
        public string PackageName => "com.pelranor.app";
        public string Name => "PelraNor";
        public Version Version { get; } = typeof(MauiProgram).Assembly.GetName().Version;
        public string VersionString => Version.ToString(3);
        public string BuildString => Version.Build.ToString(CultureInfo.InvariantCulture);
        public void ShowSettingsUI() => phone.NoteOpened("app settings");
        /// <summary>
        /// Always light, where MAUI's AppInfo follows the theme set on the device.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>
    /// Fixed values, not read from a device as MAUI's DeviceInfo does.
    /// </summary>
    sealed class PhoneDeviceInfo : IDeviceInfo
    {
        public string Model => "Device";
        public string Manufacturer => "PelraNor";
        public string Name => "phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>Everything that would leave the app for another one: printed and kept in Phone.Opened.</summary>
    sealed class Opener(Phone phone) : ILauncher, IBrowser, IEmail, IMap, IPhoneDialer, IWebAuthenticator
    {
        Task<bool> Note(string what)
        {
            phone.NoteOpened(what);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Always true, unlike MAUI's Launcher, which asks the system whether any app can handle
        /// the URI.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Note(uri.ToString());
        public Task<bool> OpenAsync(OpenFileRequest request) => Note("file " + request.File?.FullPath);
        public Task<bool> TryOpenAsync(Uri uri) => Note(uri.ToString());
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Note(uri.ToString());

        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage message) => Note($"mail to {string.Join(", ", message?.To ?? [])}: {message?.Subject}");

        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) => TryOpenAsync(latitude, longitude, options);
        public Task OpenAsync(Placemark placemark, MapLaunchOptions options) => TryOpenAsync(placemark, options);
        public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
            Note(FormattableString.Invariant($"map {latitude}, {longitude}"));
        public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) =>
            Note($"map {placemark?.Thoroughfare}, {placemark?.Locality}, {placemark?.AdminArea}");

        public bool IsSupported => true;
        public void Open(string number) => Note("dial " + number);

        public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options) =>
            AuthenticateAsync(options, CancellationToken.None);

        public async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options, CancellationToken token)
        {
            await Note("sign-in " + options?.Url);
            // Shows no browser and returns a fixed access token, where MAUI's WebAuthenticator
            // opens the sign-in page and returns what its callback URL carries.
            return new WebAuthenticatorResult(new Dictionary<string, string> { ["access_token"] = "device-token" });
        }
    }

    /// <summary>File and media pickers: answer with the file named by the last `file` command, or cancel.</summary>
    sealed class FilePickers(Phone phone) : IFilePicker, IMediaPicker
    {
        Task<FileResult> Pick() => Task.FromResult(phone.PickedFile == null ? null : (FileResult)Activator.CreateInstance(PickedFileType, phone.PickedFile));
        async Task<List<FileResult>> PickList() => await Pick() is { } file ? [file] : [];

        public Task<FileResult> PickAsync(PickOptions options) => Pick();
        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options) => await PickList();
        public bool IsCaptureSupported => true;
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options) => Pick();
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options) => PickList();
        /// <summary>
        /// Capture opens no camera and answers with the same picked file as the pickers.
        /// </summary>
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options) => Pick();
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options) => Pick();
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options) => PickList();
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options) => Pick();
    }

    /// <summary>
    /// A FileResult whose OpenReadAsync reads the file, as a platform's does (the portable one
    /// throws): it overrides Essentials' internal PlatformOpenReadAsync, which only a type made at
    /// run time that ignores the access checks can.
    /// </summary>
    static readonly Type PickedFileType = MakePickedFileType();

    static Type MakePickedFileType()
    {
        var assembly = System.Reflection.Emit.AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PhoneFiles"), System.Reflection.Emit.AssemblyBuilderAccess.Run);
        assembly.SetCustomAttribute(new System.Reflection.Emit.CustomAttributeBuilder(
            typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor([typeof(string)]), [typeof(FileBase).Assembly.GetName().Name]));
        var type = assembly.DefineDynamicModule("PhoneFiles").DefineType("PhoneFile", TypeAttributes.Public, typeof(FileResult));

        var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]).GetILGenerator();
        il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
        il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)]));
        il.Emit(System.Reflection.Emit.OpCodes.Ret);

        var platformOpen = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic);
        var open = type.DefineMethod(platformOpen.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        il = open.GetILGenerator();
        il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(FileBase).GetProperty(nameof(FileBase.FullPath)).GetMethod);
        il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(File).GetMethod(nameof(File.OpenRead), [typeof(string)]));
        il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(typeof(Stream)));
        il.Emit(System.Reflection.Emit.OpCodes.Ret);
        type.DefineMethodOverride(open, platformOpen);
        return type.CreateType();
    }
}

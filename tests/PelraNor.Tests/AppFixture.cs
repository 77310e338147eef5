using Microsoft.AspNetCore.Builder;
using PelraNor.Device;
using PelraNor.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelraNor.Tests;

/// <summary>
/// The server stand-in on a free loopback port and one phone running the app against it. The
/// app's services are process-wide, so every test shares this phone and starts the app anew.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public const string Homeowner = "homeowner@example.com";
    public const string HomeownerPassword = "Homeowner1";
    public const string BoardMember = "board@example.com";
    public const string BoardMemberPassword = "Board1234";

    WebApplication _server;

    public Phone Phone { get; private set; }
    public ServerData Data => ServerApp.Data;

    public async Task InitializeAsync()
    {
        _server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _server.StartAsync();
        var url = _server.Urls.First().TrimEnd('/');
        Environment.SetEnvironmentVariable("PELRANOR_REST_URL", url + "/api/");
        Environment.SetEnvironmentVariable("PELRANOR_IDP_URL", url + "/idp/");

        Phone = new Phone(Path.Combine(Path.GetTempPath(), "pelranor-tests-" + Guid.NewGuid().ToString("N"))) { Out = TextWriter.Null };
        Phone.Start();
    }

    public async Task DisposeAsync()
    {
        await _server.StopAsync();
        Directory.Delete(Phone.DataDir, true);
    }

    /// <summary>The app as just installed: nothing saved on the phone.</summary>
    public Phone FreshStart()
    {
        Phone.Invoke(() => Preferences.Default.Clear());
        Phone.PickedFile = null;
        Phone.Restart();
        return Phone;
    }

    /// <summary>A fresh start, then SIGN IN on the start page and the login page.</summary>
    public Phone SignIn(string email, string password)
    {
        FreshStart();
        Phone.Tap("SIGN IN");
        Phone.Fill("Email Address", email);
        Phone.Fill("Password", password);
        Phone.Tap("SIGN IN");
        return Phone;
    }

    /// <summary>Signs in, picks the community if given, and taps the tile.</summary>
    public Phone Open(string tile, string community = null, string email = Homeowner, string password = HomeownerPassword)
    {
        SignIn(email, password);
        if (community != null)
            Assert.True(Phone.Pick("", community));
        Assert.True(Phone.Tap(tile));
        return Phone;
    }

    /// <summary>Writes a file in the phone's data folder; the next file or photo pick returns it.</summary>
    public string PickFile(string name, byte[] data)
    {
        Phone.PickedFile = Path.Combine(Directory.CreateDirectory(Path.Combine(Phone.DataDir, "picks")).FullName, name);
        File.WriteAllBytes(Phone.PickedFile, data);
        return Phone.PickedFile;
    }

    /// <summary>Runs steps while nothing answers at the app's server addresses, as when the network is down.</summary>
    public void Offline(Action steps)
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var closed = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var rest = Environment.GetEnvironmentVariable("PELRANOR_REST_URL");
        var idp = Environment.GetEnvironmentVariable("PELRANOR_IDP_URL");
        Environment.SetEnvironmentVariable("PELRANOR_REST_URL", closed + "/api/");
        Environment.SetEnvironmentVariable("PELRANOR_IDP_URL", closed + "/idp/");
        try
        {
            steps();
        }
        finally
        {
            Environment.SetEnvironmentVariable("PELRANOR_REST_URL", rest);
            Environment.SetEnvironmentVariable("PELRANOR_IDP_URL", idp);
        }
    }

    public string Screen => Phone.Render();

    public string PageTitle => Screen.Split('\n')[0];
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}

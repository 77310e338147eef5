// Stand-in for the association's servers (the real ones cannot be had).
namespace PelraNor.Server
{
    /// <summary>
    /// Builds the stand-in server: loads seed.json into one ServerData and maps every stood-in
    /// service. Default address http://localhost:5080, `--urls` to change. After StartAsync the
    /// real bound address (also for port 0) is in app.Urls.
    /// </summary>
    public static class ServerApp
    {
        public const string DefaultUrl = "http://localhost:5080";

        /// <summary>The data of the app built last (the same object as the ServerData service).</summary>
        public static ServerData Data { get; private set; }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(ServerApp).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });

            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);

            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

            var data = ServerData.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var latest = builder.Configuration["LatestAppVersion"];
            if (!string.IsNullOrEmpty(latest))
                data.LatestAppVersion = latest;
            builder.Services.AddSingleton(data);
            Data = data;

            var app = builder.Build();
            app.MapAssociationApi();
            app.MapAssociationInfoApi();
            app.MapWebPages();
            app.MapAccountTilesApi();
            app.MapBoardApi();
            app.MapCloudStorageApi();
            app.MapBoardTasksApi();
            app.MapRecordsSoapService();
            app.MapIdentityApi();
            app.MapAccountApi();
            app.MapFormsApi();
            app.MapDirectoryApi();
            app.MapGuestPassApi();
            return app;
        }
    }
}

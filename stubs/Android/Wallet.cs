// Stand-in for the Android API types WalletService calls: starting an activity prints its intent.
namespace Android.App
{
    public static class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Context
    {
        /// <summary>
        /// Prints the intent's action, data and flags instead of starting an activity, as Android's
        /// Context would.
        /// </summary>
        public void StartActivity(Intent intent) =>
            Console.WriteLine($"(would start: {intent.Action} {intent.Data} flags {intent.Flags})");
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

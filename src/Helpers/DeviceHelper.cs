namespace PelraNor.Helpers;

/// <summary>
/// Runs UI work on the app's main thread through its dispatcher.
/// </summary>
public static class DeviceHelper
{
    public static void RunOnMainThread(Action action)
    {
        Application.Current.Dispatcher.Dispatch(action);
    }

    public static Task RunOnMainThreadAsync(Func<Task> action)
    {
        return Application.Current.Dispatcher.DispatchAsync(action);
    }
}

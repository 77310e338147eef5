/*
 * Asks the server whether a newer app version exists and, if so, shows the server's message with
 * an option to open the store page. The installed version string is folded into one integer before
 * the request. A counter kept in Settings decides how many checks pass silently before the prompt
 * appears again.
 */
using System.Net;
using PelraNor.Data;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace PelraNor.Helpers
{
    public class CheckAppVersionHelper
    {
        /// <summary>
        /// Declared async void, so callers cannot await it; it runs on after they continue.
        /// </summary>
        public static async void ShowUpdateAppDialogIfNeed()
        {
            string packageVersion = AppInfo.Current.VersionString;
            // Folding example: "1.2.3" joins major and minor into "12", pads it to "1200", then
            // adds build 3 to give 1203; "10.12" gives 1012 with nothing added.
            string[] arrVerions = packageVersion.Split('.');
            if (arrVerions.Length == 0) return;
            packageVersion = arrVerions[0];
            if (arrVerions.Length > 1) { packageVersion += arrVerions[1]; }
            while (packageVersion.Length < 4) { packageVersion += "0"; }

            int versionNum = 0;

            if (!int.TryParse(packageVersion, out versionNum)) return;
            if (arrVerions.Length > 2)
            {
                int buildNumber = 0;
                if (int.TryParse(arrVerions[2], out buildNumber)) versionNum += buildNumber;
            }

            // The number goes to the server together with the stored email; a 200 reply with a
            // non-empty body counts as an update notice, and the body is the text shown.
            var response = await new RestManager().CheckApplicationVersion(new Tuple<int, string>(versionNum, PropertiesManager.GetValue<string>("Email")));
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(content))
                {
                    // While the counter is above zero each check only decrements it, so the prompt
                    // is skipped on that many checks.
                    if (Settings.RunsToShowAppUpdateMessage > 0)
                        Settings.RunsToShowAppUpdateMessage--;
                    else
                    {
                        // "Remind me Later" sets the counter to 2, which hides the prompt for the
                        // next two checks; "Update" opens the store.
                        await AlertMessageHelper.ShowAlertWithAction("", content, "Update", "Remind me Later", ()=> { GoToUpdate(); }, () => { Settings.RunsToShowAppUpdateMessage = 2; });
                    }
                }
            }
        }

        /// <summary>
        /// Only the Android branch does anything: it opens the Play Store listing for the fixed app
        /// id in the browser.
        /// </summary>
        private static async void GoToUpdate()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var appId = "com.galvara.mobile";
                var url = "https://play.google.com/store/apps/details?id=" + appId;
                await Browser.Default.OpenAsync(url);
            }
        }
    }
}

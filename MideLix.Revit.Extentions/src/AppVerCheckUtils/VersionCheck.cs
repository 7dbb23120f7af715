using System;
using System.IO;
using System.Net;
using Ac.Mui;

namespace MideLix.Revit.Extentions.AppVerCheckUtils
{
    // Asks the update server named by MIDELIX_UPDATE_SERVER: GET <server>/<product>/latest answers "<major.minor.build> <download url>".
    public static class VersionCheck
    {
        public const string UpdateServerVariable = "MIDELIX_UPDATE_SERVER";

        private const int TimeoutMilliseconds = 5000;

        /// <summary>
        /// Note the order of the parameters: minor comes before major.
        /// </summary>
        public static bool IsUpdateRequiredForCurrentBuild(string shortName, out string updateUrl, string packageId, int versionMinor, int versionMajor, int versionBuild)
        {
            updateUrl = string.Empty;
            string server = Environment.GetEnvironmentVariable(UpdateServerVariable);
            // With no server configured there is no request, and no update is reported.
            if (string.IsNullOrWhiteSpace(server))
            {
                return false;
            }

            try
            {
                // An empty short name falls back to the package id.
                string product = string.IsNullOrWhiteSpace(shortName) ? packageId : shortName;
                string address = server.Trim().TrimEnd('/') + "/" + Uri.EscapeDataString(product ?? string.Empty) + "/latest";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
                // Connecting and reading are each bounded at 5 s, so a slow server cannot stall
                // the caller for long.
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;

                string answer;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    answer = reader.ReadToEnd();
                }

                // Any whitespace separates the version from the URL; tokens after the URL are
                // ignored.
                string[] parts = answer.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || !Version.TryParse(parts[0], out Version latest))
                {
                    return false;
                }

                Version current = new Version(versionMajor, versionMinor, versionBuild);
                // A version without a build part has Build -1, which counts as 0; revision is
                // ignored. "2.3" against current 2.3.0 is equal, so no update is reported.
                if (new Version(latest.Major, latest.Minor, Math.Max(latest.Build, 0)) <= current)
                {
                    return false;
                }

                updateUrl = parts[1];
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as network, timeout or an unreadable answer, counts as no
                // update.
                return false;
            }
        }

        public static string GetUpdateFunctionName(int componentsCount, string packageDisplayName)
        {
            // The package name is used only for a package of more than one component.
            if (componentsCount > 1 && !string.IsNullOrWhiteSpace(packageDisplayName))
            {
                return string.Format(Localization.GetString("menuItemUpdatePackage", "Update {0}"), packageDisplayName);
            }

            return Localization.GetString("menuItemUpdate", "Update");
        }
    }
}

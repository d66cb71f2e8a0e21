using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace WelvaTra.Shared
{
    /// <summary>
    /// The app store's licence check: asks Autodesk's entitlement web service whether the user may
    /// run the app. Any failure counts as not entitled.
    /// </summary>
    public static class Entitlement
    {
        private const string ServiceUrl = "https://apps.autodesk.com/webservices/checkentitlement?userid={0}&appid={1}";
        private const string StorePageUrl = "https://apps.autodesk.com/RVT/en/Detail/Index?id={0}";

        /// <summary>
        /// On refusal licenseUrl is the app's store page, else null.
        /// </summary>
        public static bool IsEntitlementValid(string appId, string userId, out string licenseUrl, int timeoutMs)
        {
            licenseUrl = string.Format(StorePageUrl, Uri.EscapeDataString(appId ?? ""));
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(userId)) return false;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(string.Format(ServiceUrl, Uri.EscapeDataString(userId), Uri.EscapeDataString(appId)));
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    if (!Regex.IsMatch(reader.ReadToEnd(), "\"IsValid\"\\s*:\\s*true", RegexOptions.IgnoreCase)) return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            licenseUrl = null;
            return true;
        }
    }
}

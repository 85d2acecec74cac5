/*
 * Fetches an app's release history from a server as JSON and returns the version string of its
 * first entry, or null when the reply reports no success, has no entries or the entry lacks a
 * version.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;

namespace PDF_Overlay
{
    public static class UpdateChecker
    {
        public static async Task<string> GetLatestVersionAsync(string serverBaseUrl, string appName)
        {
            if (string.IsNullOrWhiteSpace(serverBaseUrl)) throw new ArgumentException(nameof(serverBaseUrl));
            if (string.IsNullOrWhiteSpace(appName)) throw new ArgumentException(nameof(appName));

            string app = Uri.EscapeDataString(appName);
            string url = serverBaseUrl.TrimEnd('/') + "/api/" + app + "/history";

            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                var res = await http.GetAsync(url).ConfigureAwait(false);
                // A non-success status throws HttpRequestException to the caller instead of
                // returning null.
                res.EnsureSuccessStatusCode();

                var json = await res.Content.ReadAsStringAsync().ConfigureAwait(false);

                using (var doc = JsonDocument.Parse(json))
                {
                    var root = doc.RootElement;

                    // GetBoolean throws if success is present but is not true or false.
                    if (!root.TryGetProperty("success", out var s) || !s.GetBoolean())
                        return null;

                    if (!root.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array || data.GetArrayLength() == 0)
                        return null;

                    var first = data[0];
                    return first.TryGetProperty("version", out var v) ? v.GetString() : null;
                }
            }
        }
    }
}

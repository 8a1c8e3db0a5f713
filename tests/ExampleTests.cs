/*
 * Runs end-to-end tests against the example site, started as a separate process under mono and
 * driven over HTTP with WebClient. WithExample picks a free loopback port, starts the site with
 * the given roles, and waits for its "Listening" line before running the action. The process is
 * killed afterwards whether the action passes or fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// Starts the example's web server (built by the README's build) and runs the action against its address.
        /// </summary>
        private static void WithExample(string roles, Action<WebClient, string> action)
        {
            // Binding to port 0 makes the system choose a free port. The listener is stopped at
            // once so the example can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The executable is found four levels above the test output directory.
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/bin/Example.exe"));
            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {port} --roles {roles}") { UseShellExecute = false, RedirectStandardOutput = true }))
            using (var client = new WebClient())
            {
                try
                {
                    // ReadLine blocks until the site writes its first line, so no request is sent
                    // before the server is listening.
                    Assert.StartsWith("Listening", process.StandardOutput.ReadLine());
                    action(client, $"http://127.0.0.1:{port}");
                }
                finally
                {
                    // Killing in finally keeps a failed assertion from leaving the server running.
                    process.Kill();
                }
            }
        }

        [Fact]
        public void ExampleSite_ServesItsPageWithImages_TheStores_AndTheAdminPageToAdminsOnly()
        {
            // Running with role CmsAdmins allows the admin page. The second run with no roles
            // expects 401 from the same url.
            WithExample("CmsAdmins", (client, site) =>
            {
                var page = client.DownloadString(site + "/");
                Assert.Contains("<picture data-epi-property-name=\"Hero\">", page);
                Assert.Contains("<picture data-epi-property-name=\"AdaptiveImage\">", page);

                // Takes the first img whose src points at /AdaptiveImages/ and turns the
                // HTML-escaped &amp; back into & before requesting it.
                var url = Regex.Match(page, "<img alt=\"[^\"]*\" src=\"(/AdaptiveImages/[^\"]+)\"").Groups[1].Value.Replace("&amp;", "&");
                using (var image = Image.FromStream(new MemoryStream(client.DownloadData(site + url))))
                {
                    // 400×225 keeps a 16:9 proportion.
                    Assert.Equal(new Size(400, 225), image.Size);
                }

                Assert.Contains("\"PluginName\":\"TinyMceAdaptiveImagesPlugin\"", client.DownloadString(site + "/modules/BrivoTra.Episerver.AdaptiveImages/stores/settings/"));
                Assert.Contains("<form", client.DownloadString(site + "/AdaptiveImagesAdmin/"));
            });

            WithExample("", (client, site) =>
            {
                var refused = Assert.Throws<WebException>(() => client.DownloadString(site + "/AdaptiveImagesAdmin/"));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            });
        }
    }
}

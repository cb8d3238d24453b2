using System;
using System.Net.Http;

namespace PrireRia {


    /// <summary>
    /// Where PRIVARO Net keeps its resources, as read from its resources.json. Both paths are
    /// relative to the net's root URL.
    /// </summary>
    public class PRIVAROResourceInfo {
        private readonly String launcherManifest;
        private readonly String launcherFolder;

        public PRIVAROResourceInfo( String launcherManifest, String launcherFolder ) {
            this.launcherManifest = launcherManifest;
            this.launcherFolder = launcherFolder;
        }

        public String GetLauncherManifest() {
            return launcherManifest;
        }

        /// <summary>
        /// Returns the download URL of the release's archive, or null when the net doesn't have it.
        /// </summary>
        public String GetLauncherVersionURL( HttpClient client, String rootUrl, PrireRiaVersion version ) {
            String url = rootUrl + launcherFolder + version.GetFile();

            using( HttpResponseMessage response = client.Send( new HttpRequestMessage( HttpMethod.Head, url ) ) )
                return response.IsSuccessStatusCode ? url : null;
        }
    }
}

/*
 * Holds what LauncherBoot.LoadPRIVARONet builds: a shared HttpClient, the root URL read from
 * PRIVARO_NET_URL, the resource info (null when resources.json couldn't be read) and the offline
 * flag. Callers join the root URL with resource paths and fetch through the same client, and
 * DownloadFile reads the public isOffline field on each call.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrireRia {


    /// <summary>
    /// Connection to PRIVARO Net: its HTTP client, root URL and resource info.
    /// </summary>
    public class PRIVARONet {
        public bool isOffline;

        private readonly HttpClient client;
        private readonly String rootUrl;
        private readonly PRIVAROResourceInfo resourceInfo;

        public PRIVARONet( HttpClient client, String rootUrl, PRIVAROResourceInfo resourceInfo, bool isOffline ) {
            this.client = client;
            this.rootUrl = rootUrl;
            this.resourceInfo = resourceInfo;
            this.isOffline = isOffline;
        }

        public HttpClient GetHttpClient() {
            return client;
        }

        public String GetRootUrl() {
            return rootUrl;
        }

        public PRIVAROResourceInfo GetResourceInfo() {
            return resourceInfo;
        }

        public Task<Stream> DownloadFile( String url ) {
            // Offline gives a null task, so callers must check for null before awaiting; online, a
            // failed request shows up as HttpRequestException when the task is awaited.
            return isOffline ? null : client.GetStreamAsync( url );
        }
    }
}

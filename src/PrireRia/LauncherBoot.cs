using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;

namespace PrireRia {


    /// <summary>
    /// Connects to PRIVARO Net, whose root URL is the environment variable PRIVARO_NET_URL, and
    /// loads its launcher manifest.
    /// </summary>
    public static class LauncherBoot {
        private const String PRIVARO_NET_URL = "PRIVARO_NET_URL";

        /// <summary>
        /// The net is offline when forced, when PRIVARO_NET_URL is unset or when nothing answers
        /// there. An answer without readable resource info leaves the resource info null.
        /// </summary>
        public static PRIVARONet LoadPRIVARONet( bool forceOffline ) {
            String rootUrl = Environment.GetEnvironmentVariable( PRIVARO_NET_URL );
            HttpClient client = new HttpClient();
            bool isOffline = forceOffline || rootUrl == null;
            PRIVAROResourceInfo resourceInfo = null;

            if( !isOffline ) {
                try {
                    JsonElement resources = GetJson( client, rootUrl + "resources.json" );
                    resourceInfo = new PRIVAROResourceInfo( resources.GetProperty( "launcherManifest" ).GetString(), resources.GetProperty( "launcherFolder" ).GetString() );
                } catch( HttpRequestException e ) when( e.StatusCode == null ) {
                    isOffline = true;
                } catch( Exception e ) when( IsUnreadable( e ) ) {
                }
            }
            return new PRIVARONet( client, rootUrl, resourceInfo, isOffline );
        }

        /// <summary>
        /// Returns null when the manifest can't be had or read.
        /// </summary>
        public static PrireRiaManifest LoadLauncherManifest( PRIVARONet net ) {
            try {
                JsonElement manifest = GetJson( net.GetHttpClient(), net.GetRootUrl() + net.GetResourceInfo().GetLauncherManifest() );
                List<PrireRiaVersion> launcherVersions = new List<PrireRiaVersion>();

                foreach( JsonElement launcher in manifest.GetProperty( "launcherVersions" ).EnumerateArray() )
                    launcherVersions.Add( new PrireRiaVersion( launcher.GetProperty( "version" ).GetString(), launcher.GetProperty( "file" ).GetString(), launcher.GetProperty( "encrypted" ).GetBoolean() ) );

                return new PrireRiaManifest( manifest.GetProperty( "latestLauncher" ).GetString(), launcherVersions.ToArray() );
            } catch( Exception e ) when( IsUnreadable( e ) ) {
                return null;
            }
        }

        private static JsonElement GetJson( HttpClient client, String url ) {
            return JsonDocument.Parse( client.GetStringAsync( url ).GetAwaiter().GetResult() ).RootElement;
        }

        // No answer, an error status, no JSON, or JSON without the expected properties.
        private static bool IsUnreadable( Exception e ) {
            return e is HttpRequestException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException;
        }
    }
}

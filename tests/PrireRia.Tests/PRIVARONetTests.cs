/*
 * Each test gets its own HttpListener on a free loopback port, a background loop that serves files
 * from the folder in served, a fresh temporary install folder, and PRIVARO_NET_URL pointing at the
 * listener, so that LauncherBoot talks to it. Tests change what the net offers by pointing served
 * at another folder. Dispose closes the listener, which ends the serving loop, and deletes the
 * install folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Xunit;

namespace PrireRia.Tests {
    // Serves a folder over HTTP on 127.0.0.1 as PRIVARO Net; PRIVARO_NET_URL points at it.
    public class PRIVARONetTests : IDisposable {
        // Resource info of a net that keeps its manifest and archives at its root.
        private const string Resources = """{"launcherManifest": "manifest.json", "launcherFolder": ""}""";

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own port and listener.
        /// </summary>
        private readonly string url = "http://127.0.0.1:" + FreePort() + "/";
        private readonly string install = Directory.CreateTempSubdirectory().FullName;
        private string served = Path.Combine( AppContext.BaseDirectory, "privaro-net" );

        public PRIVARONetTests() {
            listener.Prefixes.Add( url );
            listener.Start();
            // Serve blocks in GetContext on a pool thread until Dispose closes the listener, which
            // makes GetContext throw one of the exceptions Serve catches.
            Task.Run( Serve );
            // The trailing slash matters, because LauncherBoot appends resource names directly, as
            // in url + "resources.json".
            Environment.SetEnvironmentVariable( "PRIVARO_NET_URL", url );
        }

        public void Dispose() {
            listener.Close();
            Directory.Delete( install, true );
        }

        private static int FreePort() {
            // Port 0 lets the OS choose a free port; stopping the probe releases it for the
            // HttpListener.
            TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
            probe.Start();
            int port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
            probe.Stop();
            return port;
        }

        private void Serve() {
            try {
                while( true ) {
                    HttpListenerContext context = listener.GetContext();
                    // For example, /manifest.json maps to served/manifest.json. served is read on
                    // every request, so reassigning it changes what later requests get.
                    string file = Path.Combine( served, context.Request.Url.AbsolutePath.TrimStart( '/' ) );
                    // A missing file gives 404. An existing file answers 200, but only GET gets a
                    // body, so the HEAD request in GetLauncherVersionURL succeeds without
                    // receiving the archive.
                    if( !File.Exists( file ) )
                        context.Response.StatusCode = 404;
                    else if( context.Request.HttpMethod == "GET" )
                        context.Response.OutputStream.Write( File.ReadAllBytes( file ) );
                    // Closing sends the response; without it the client would keep waiting.
                    context.Response.Close();
                }
            } catch( Exception e ) when( e is HttpListenerException || e is ObjectDisposedException ) {
            }
        }

        // A net whose manifest names one release, 2.0, in the given file; the archives in data/ are there.
        private void ServeRelease( string file, bool encrypted ) {
            served = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText( Path.Combine( served, "resources.json" ), Resources );
            File.WriteAllText( Path.Combine( served, "manifest.json" ),
                $$"""{"latestLauncher": "2.0", "launcherVersions": [{"version": "2.0", "file": "{{file}}", "encrypted": {{( encrypted ? "true" : "false" )}}}]}""" );
            // Every file in data/ is copied, so the named archive is absent only when data/ lacks
            // it, as with missing.7z.
            foreach( string archive in Directory.GetFiles( Path.Combine( AppContext.BaseDirectory, "data" ) ) )
                File.Copy( archive, Path.Combine( served, Path.GetFileName( archive ) ) );
        }

        // Joined as Program.cs joins them.
        private static int Update( string installFolder ) {
            // Passing false leaves the offline decision to PRIVARO_NET_URL and to whether the
            // listener answers.
            PRIVARONet net = LauncherBoot.LoadPRIVARONet( false );
            return LauncherPatcher.UpdateLauncher( net, LauncherBoot.LoadLauncherManifest( net ), installFolder );
        }

        [Fact]
        public void UpdateLauncher_InstallsTheLatestRelease() {
            Assert.Equal( LauncherPatcher.INSTALL_CODE_DEPLOY_SUCCESS, Update( install ) );
            Assert.Equal( "PRIVARO Launcher 1.1.0.0\n", File.ReadAllText( Path.Combine( install, "version.txt" ) ) );
            Assert.Equal( "Launcher notes for 1.1.0.0\n", File.ReadAllText( Path.Combine( install, "data", "notes.txt" ) ) );
        }

        [Fact]
        public void UpdateLauncher_EncryptedReleaseNeedsTheTypedPassword() {
            ServeRelease( "encrypted.7z", true );

            // The password prompt reads from this replaced console input; "secret" is the password
            // the archive was made with.
            Console.SetIn( new StringReader( "secret\n" ) );
            Assert.Equal( LauncherPatcher.INSTALL_CODE_DEPLOY_SUCCESS, Update( install ) );
            Assert.Equal( "secret\n", File.ReadAllText( Path.Combine( install, "secret.txt" ) ) );

            Console.SetIn( new StringReader( "wrong\n" ) );
            // The second run uses a fresh folder, apart from the files the first run installed.
            Assert.Equal( LauncherPatcher.INSTALL_CODE_DEPLOY_INVALID_PASS, Update( Directory.CreateTempSubdirectory().FullName ) );
        }

        [Fact]
        public void UpdateLauncher_ReportsAFileInAFolderWithoutEntryAsPartial() {
            // Holds data/notes.txt but no entry for data/.
            ServeRelease( "no-folder-entry.7z", false );

            Assert.Equal( LauncherPatcher.INSTALL_CODE_DEPLOY_PARTIAL, Update( install ) );
        }

        [Fact]
        public void UpdateLauncher_FailsWhenTheNetLacksTheArchive() {
            ServeRelease( "missing.7z", false );

            // missing.7z is not in data/, so the HEAD check gets 404, GetLauncherVersionURL
            // returns null, and the download-failed code is expected.
            Assert.Equal( LauncherPatcher.INSTALL_CODE_DOWNLOAD_FAILED, Update( install ) );
        }

        [Fact]
        public void LauncherBoot_TellsOfflineFromMissingInfoAndManifest() {
            Environment.SetEnvironmentVariable( "PRIVARO_NET_URL", null );
            // With the variable unset, LoadPRIVARONet goes offline without sending any request.
            Assert.True( LauncherBoot.LoadPRIVARONet( false ).isOffline );

            Environment.SetEnvironmentVariable( "PRIVARO_NET_URL", "http://127.0.0.1:" + FreePort() + "/" );
            // Nothing listens on a freshly probed port, so the request fails with no status code,
            // which counts as offline.
            Assert.True( LauncherBoot.LoadPRIVARONet( false ).isOffline );

            Environment.SetEnvironmentVariable( "PRIVARO_NET_URL", url );
            // In an empty folder resources.json gives 404, an HttpRequestException with a status,
            // which IsUnreadable accepts, so the net stays online with null resource info.
            served = Directory.CreateTempSubdirectory().FullName;
            PRIVARONet net = LauncherBoot.LoadPRIVARONet( false );
            Assert.False( net.isOffline );
            Assert.Null( net.GetResourceInfo() );

            File.WriteAllText( Path.Combine( served, "resources.json" ), Resources );
            // resources.json now resolves, but manifest.json gives 404, so LoadLauncherManifest
            // returns null.
            Assert.Null( LauncherBoot.LoadLauncherManifest( LauncherBoot.LoadPRIVARONet( false ) ) );
        }

        [Fact]
        [UnsupportedOSPlatform( "windows" )]
        public void ZaldeVik_InstallsTheUpdateAndStartsTheLauncher() {
            // A shell script with SetUnixFileMode stands in for the launcher, which is why this
            // test is marked as unsupported on Windows.
            string launcher = Path.Combine( install, "start.sh" );
            File.WriteAllText( launcher, "#!/bin/sh\necho started > started.txt\n" );
            // Without the execute bit the script could not be started as the launcher.
            File.SetUnixFileMode( launcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute );

            ProcessStartInfo psi = new ProcessStartInfo( "dotnet" );
            psi.ArgumentList.Add( Path.Combine( AppContext.BaseDirectory, "ZaldeVik.dll" ) );
            psi.ArgumentList.Add( "-autoinstall" );
            psi.ArgumentList.Add( "-curversion=1.0.0.0" );
            psi.ArgumentList.Add( "-runlauncher=start.sh" );
            // ZaldeVik runs in the install folder, so the update lands there, and start.sh writes
            // started.txt there too.
            psi.WorkingDirectory = install;
            psi.RedirectStandardOutput = true;
            // Redirecting input keeps the child process from reading the test runner's console.
            psi.RedirectStandardInput = true;
            using Process zaldeVik = Process.Start( psi );
            // Ends when the launcher, which shares the output, has ended too.
            string output = zaldeVik.StandardOutput.ReadToEnd();
            zaldeVik.WaitForExit();

            Assert.Contains( "New PRIVARO Launcher version is available: 1.1.0.0.", output );
            Assert.Contains( "# SUCCESS: PRIVARO Launcher update successfully installed.", output );
            Assert.Equal( 0, zaldeVik.ExitCode );
            Assert.True( File.Exists( Path.Combine( install, "data", "notes.txt" ) ) );
            Assert.Equal( "started\n", File.ReadAllText( Path.Combine( install, "started.txt" ) ) );
        }
    }
}

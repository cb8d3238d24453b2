using System;
namespace PrireRia {


    /// <summary>
    /// Launcher manifest of PRIVARO Net: the latest launcher version and the launcher releases.
    /// </summary>
    public class PrireRiaManifest {
        private readonly String latestLauncher;
        private readonly PrireRiaVersion[] launcherVersions;

        public PrireRiaManifest( String latestLauncher, PrireRiaVersion[] launcherVersions ) {
            this.latestLauncher = latestLauncher;
            this.launcherVersions = launcherVersions;
        }

        public String GetLatestLauncher() {
            return latestLauncher;
        }

        /// <summary>
        /// Returns the release with the given version, or null when there is none.
        /// </summary>
        public PrireRiaVersion GetVersionFromString( String version ) {
            foreach( PrireRiaVersion launcherVersion in launcherVersions )
                if( launcherVersion.GetVersion() == version )
                    return launcherVersion;

            return null;
        }
    }
}

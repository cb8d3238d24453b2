/*
 * Holds one server build's description: its version, file, encryption flag, hash and the game
 * versions it supports. All values are set once in the constructor and read through getters.
 */
using System;

namespace PrireRia {


    public class PRIVAROServerVersion {
        private readonly String version;
        private readonly String file;
        private readonly bool isEncrypted;
        private readonly String hash;
        private readonly String[] supportedGameVersions;

        public PRIVAROServerVersion( String version, String file, bool isEncrypted, String hash, String[] supportedGameVersions ) {
            this.version = version;
            this.file = file;
            this.isEncrypted = isEncrypted;
            this.hash = hash;
            this.supportedGameVersions = supportedGameVersions;
        }

        public String GetVersion() {
            return version;
        }

        public String GetFile() {
            return file;
        }

        public bool IsEncrypted() {
            return isEncrypted;
        }

        public String GetHash() {
            return hash;
        }

        public String[] GetSupportedGameVersions() {
            return supportedGameVersions;
        }

        /// <summary>
        /// Returns false if either the requested game version or this build's own version is null.
        /// Otherwise it does an exact, case-sensitive match against each listed entry: with entries
        /// "1.2" and "1.3", "1.3" matches but "1.3.0" and "1.3 " do not.
        /// </summary>
        public bool IsGameVersionSupported(string gameVersion) {
            if(gameVersion == null) 
                return false;
            if(version == null)
                return false;

            foreach( string s in GetSupportedGameVersions() )
                if(s.Equals( gameVersion ))
                    return true;

            return false;
        }
    }
}

/*
 * Holds one launcher build's version string, its file and whether that file is encrypted, fixed at
 * construction and exposed through getters.
 */
using System;
namespace PrireRia {


    public class PrireRiaVersion {
        private readonly String version;
        private readonly String file;
        private readonly bool isEncrypted;

        public PrireRiaVersion( String version, String file, bool isEncrypted ) {
            this.version = version;
            this.file = file;
            this.isEncrypted = isEncrypted;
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
    }
}

/*
 * Checks LauncherPatcher's archive probes against archives copied into data/ beside the test
 * binaries.
 */
using System;
using System.IO;
using Xunit;

namespace PrireRia.Tests {
    public class LauncherPatcherArchiveTests {
        private static readonly string Plain = Path.Combine( AppContext.BaseDirectory, "data", "plain.7z" );
        // AES with encrypted names (7zz -psecret -mhe=on).
        private static readonly string Encrypted = Path.Combine( AppContext.BaseDirectory, "data", "encrypted.7z" );

        [Fact]
        public void IsArchiveEncrypted_TellsAnEncryptedArchiveFromAPlainOne() {
            Assert.False( LauncherPatcher.IsArchiveEncrypted( Plain ) );
            Assert.True( LauncherPatcher.IsArchiveEncrypted( Encrypted ) );
            // A path with no file behind it is expected to count as not encrypted instead of
            // throwing.
            Assert.False( LauncherPatcher.IsArchiveEncrypted( Path.Combine( AppContext.BaseDirectory, "data", "missing.7z" ) ) );
        }

        [Fact]
        public void CheckArchive_PassesOnlyWithTheRightPassword() {
            Assert.True( LauncherPatcher.CheckArchive( Encrypted, "secret" ) );
            // A wrong password is expected to make the check return false, not throw.
            Assert.False( LauncherPatcher.CheckArchive( Encrypted, "wrong" ) );
        }
    }
}

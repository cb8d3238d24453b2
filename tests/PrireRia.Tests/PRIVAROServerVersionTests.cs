/*
 * Checks that a server release matches a game version only by an exact listed string.
 */
using PrireRia;
using Xunit;

namespace PrireRia.Tests {
    public class PRIVAROServerVersionTests {
        [Fact]
        public void IsGameVersionSupported_MatchesOnlyAListedGameVersion() {
            string[] gameVersions = { "0.9", "1.0" };
            PRIVAROServerVersion server = new PRIVAROServerVersion( "2.0", "server.7z", false, "hash", gameVersions );

            Assert.True( server.IsGameVersionSupported( "1.0" ) );
            Assert.False( server.IsGameVersionSupported( "1.1" ) );
            // A null game version matches nothing in the list.
            Assert.False( server.IsGameVersionSupported( null ) );
            // A release built with a null first argument is expected to support no game version,
            // even one that is listed.
            Assert.False( new PRIVAROServerVersion( null, "server.7z", false, "hash", gameVersions ).IsGameVersionSupported( "1.0" ) );
        }
    }
}

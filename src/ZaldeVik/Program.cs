/*
 * Runs a console updater for the launcher. It parses the command-line switches, prepares the
 * archive library and temp folder, then connects and fetches the launcher manifest. It compares
 * the installed launcher version with the latest one and, on confirmation or auto-install, calls
 * the patcher and prints a message for its status code. Every path then meets at SkipToEnd, which
 * clears the temp folder again and either starts the requested launcher or waits for a keypress.
 */
using SevenZip;
using System;
using System.Diagnostics;
using System.IO;
using PrireRia;


namespace ZaldeVik {
    class Program {
        /// <summary>
        /// When no -curversion switch is given, the installed version is read from this file's
        /// FileVersion in the working directory.
        /// </summary>
        private const string PrireRiaEXE = "PrireRia.exe";
        private const string INPUT_YES_0 = "y";
        private const string INPUT_YES_1 = "yes";

        private const string INPUT_NO_0 = "n";
        private const string INPUT_NO_1 = "no";

        /// <summary>
        /// Switches are matched with StartsWith, so "-autoinstallnow" also turns auto-install on.
        /// For the value switches, everything after the prefix becomes the value.
        /// </summary>
        public const string ARG_AUTOINSTALL = "-autoinstall";
        public const string ARG_CURVERSION = "-curversion=";
        public const string ARG_RUN_LAUNCHER = "-runlauncher=";

        static void Main(string[] args) {
            bool autoInstall = false;
            string? curVersion = null;
            string? runLauncher = null;

            // Later arguments overwrite earlier ones. "-curversion=1.0.2" yields "1.0.2", and a
            // bare "-curversion=" yields an empty but non-null string that is still used as the
            // version.
            foreach( string arg in args ) {
                if(arg.StartsWith( ARG_AUTOINSTALL ))
                    autoInstall = true;
                else if(arg.StartsWith( ARG_CURVERSION ))
                    curVersion = arg.Substring( ARG_CURVERSION.Length, arg.Length - ARG_CURVERSION.Length );
                else if(arg.StartsWith( ARG_RUN_LAUNCHER ))
                    runLauncher = arg.Substring( ARG_RUN_LAUNCHER.Length, arg.Length - ARG_RUN_LAUNCHER.Length );
            }

            // Points the SevenZip wrapper at 7z.dll in the working directory before the patcher
            // runs later in this method.
            SevenZipBase.SetLibraryPath( Directory.GetCurrentDirectory() + @"\7z.dll" );
            // The temp folder is cleared here and again at SkipToEnd, so each run starts and
            // finishes without leftovers.
            LauncherPatcher.DeleteTempFolder();
            PRIVARONet net = LauncherBoot.LoadPRIVARONet( false );
            if(!net.isOffline) {
                Console.WriteLine( "Connected to PRIVARO Net..." );
                // Each of the three nested checks prints its own message on failure and falls
                // through to SkipToEnd without updating.
                if(net.GetResourceInfo() != null) {
                    PrireRiaManifest? launcherManifest = LauncherBoot.LoadLauncherManifest( net );
                    if(launcherManifest != null) {
                        Console.WriteLine( "PRIVARO Launcher Manifest retrieved..." );

                        string launcherPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + PrireRiaEXE;

                        string? currentLauncher = null;

                        // A version passed on the command line takes precedence over the file's
                        // own version resource.
                        if(curVersion != null) {
                            currentLauncher = curVersion;
                        } else {
                            if (File.Exists( launcherPath ))
                                currentLauncher = FileVersionInfo.GetVersionInfo( launcherPath ).FileVersion;
                            else
                                Console.WriteLine( "Can't find PrireRia.exe in this directory!" );
                        }
                        // FileVersion can be null, and so can currentLauncher when the file is
                        // missing. "NONE" is used in that case, so the comparison below still runs
                        // and normally reports an update.
                        if(currentLauncher == null)
                            currentLauncher = "NONE";

                        if(currentLauncher != null) {
                            Console.WriteLine( "Current launcher version: " + currentLauncher );

                            // The comparison ignores case and does not order versions, so any
                            // mismatch counts as an update. For example, local "1.0.3" against
                            // latest "1.0.2" still offers the update.
                            if( currentLauncher.ToLower().Equals( launcherManifest.GetLatestLauncher().ToLower() )) {
                                Console.WriteLine( "Launcher is up to date (" + currentLauncher + "). No need to update.");
                                goto SkipToEnd;
                            }

                            Console.WriteLine( "New PRIVARO Launcher version is available: " + launcherManifest.GetLatestLauncher() + "." );

                            bool doUpdate = false;

                            // Auto-install skips the prompt entirely.
                            if(autoInstall)
                                doUpdate = true;
                            else {
                                Console.WriteLine( "Install Update? ("+INPUT_YES_0+"/"+INPUT_NO_0+")" );
                                var userInput = Console.In.ReadLine();
                                // Answers are lowercased, so "Y" and "YES" are accepted. Null (end
                                // of input), empty or unrecognised answers leave doUpdate false,
                                // and only an explicit "n" or "no" prints the cancel message.
                                if(userInput != null && userInput.Length > 0) {
                                    userInput = userInput.ToLower();

                                    if(userInput.Equals( INPUT_YES_0.ToLower() ) || userInput.Equals( INPUT_YES_1.ToLower() )) {
                                        doUpdate = true;
                                    } else if(userInput.Equals( INPUT_NO_0.ToLower() ) || userInput.Equals(INPUT_NO_1.ToLower())) {
                                        Console.WriteLine( "Updating cancelled." );

                                    }
                                }
                            }

                            if(!doUpdate)
                                goto SkipToEnd;

                            Console.WriteLine( "Downloading the new update..." );
                            // The working directory is the install target. The returned code picks
                            // one of the messages below, and a code not listed in the switch
                            // prints nothing.
                            int status = LauncherPatcher.UpdateLauncher( net, launcherManifest, Environment.CurrentDirectory );

                            switch(status) {
                                case LauncherPatcher.INSTALL_CODE_DOWNLOAD_FAILED:
                                    Console.WriteLine( "# ERROR: Failed to download the PRIVARO Launcher update! Make sure your AV/Firewall isn't blocking it, or contact the PRIVARO team about this." );
                                    break;
                                case LauncherPatcher.INSTALL_CODE_DEPLOY_FAILED:
                                    Console.WriteLine( "# ERROR: PRIVARO Update was retrieved but failed to install! Please try to manually reinstall the PRIVARO Launcher.");
                                    break;
                                case LauncherPatcher.INSTALL_CODE_DEPLOY_PARTIAL:
                                    Console.WriteLine( "# WARNING: PRIVARO Launcher Update was installed with errors! We recommend to reinstall the PRIVARO Launcher manually." );
                                    break;
                                case LauncherPatcher.INSTALL_CODE_DEPLOY_SUCCESS:
                                    Console.WriteLine( "# SUCCESS: PRIVARO Launcher update successfully installed. You may close this window now." );
                                    break;
                                case LauncherPatcher.INSTALL_CODE_DEPLOY_INVALID_PASS:
                                    Console.WriteLine( "# ERROR: Invalid password!" );
                                    break;
                            }

                            goto SkipToEnd;
                        } else {
                            Console.WriteLine( "PrireRia.exe doesn't specify a version.");
                        }
                    } else
                        Console.WriteLine( "PRIVARO Net isn't offline, but the Launcher Manifest resource isn't reachable! Please contact the PRIVARO Team about this." );
                } else
                    Console.WriteLine( "PRIVARO Net isn't offline, but it's not sending us the info. Please contact the PRIVARO Team about this!" );
            } else
                Console.WriteLine( "PRIVARO Net seems to be offline. Can't update launcher!" );

            // Reached both by the gotos and by falling through after any failure message, so
            // cleanup and launcher start happen on every path.
            SkipToEnd:
            LauncherPatcher.DeleteTempFolder();

            if( runLauncher != null) {
                // The launcher to run is resolved against the working directory and may differ
                // from PrireRia.exe.
                string launcherPath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + runLauncher;
                if( File.Exists( launcherPath ) ) {
                    Console.WriteLine( "Starting PRIVARO Launcher... " + launcherPath );

                    // UseShellExecute lets the operating system open the file. The method then
                    // returns at once, without waiting for the process or a keypress.
                    ProcessStartInfo psi = new ProcessStartInfo(launcherPath);
                    psi.UseShellExecute = true;
                    Process.Start( psi );

                    return;
                } else
                    Console.WriteLine( "File not found: "+launcherPath+"!" );

            }

            // Reached when no launcher was requested or the file was not found, and blocks until a
            // key is pressed.
            Console.WriteLine( "Press any key to continue..." );
            Console.ReadKey();
        }
    }


}

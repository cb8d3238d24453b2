/*
 * Downloads the newest launcher build named in a manifest and unpacks its 7-Zip archive into a
 * deploy folder, reporting the outcome as one of the INSTALL_CODE values. UpdateLauncher resolves
 * the version and download URL, buffers the download in memory and hands the stream to
 * deployPatch, which asks for a password on the console when the version is marked encrypted. A
 * file that can't be written in place is renamed with TEMP_POSTFIX and moved into the temp folder
 * from GetOrCreateTempFolder before a second try. DeleteTempFolder removes that folder afterwards.
 */
using SevenZip;
using System;
using System.Buffers;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrireRia
{
    public class LauncherPatcher
    {
        public static readonly bool USE_CUSTOM_TEMP_FOLDER = true;
        /// <summary>
        /// Built from the working directory when the class is first used, so a later change of
        /// working directory does not move it.
        /// </summary>
        public static readonly string CUSTOM_TEMP_FOLDER = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "_temp";
        public static readonly bool CUSTOM_TEMP_FOLDER_IS_HIDDEN = true;
        public static readonly string TEMP_POSTFIX = ".tmp";

        /// <summary>
        /// Result codes returned by UpdateLauncher and deployPatch.
        /// </summary>
        public const int INSTALL_CODE_DOWNLOAD_FAILED = 0;
        public const int INSTALL_CODE_DEPLOY_FAILED = 1;
        public const int INSTALL_CODE_DEPLOY_PARTIAL = 2;
        public const int INSTALL_CODE_DEPLOY_SUCCESS = 3;
        public const int INSTALL_CODE_DEPLOY_INVALID_PASS = 4;

        /// <summary>
        /// On the first call this creates the folder and sets Hidden on it. Later calls return the
        /// existing path without touching its attributes.
        /// </summary>
        public static string GetOrCreateTempFolder()
        {
            if (LauncherPatcher.USE_CUSTOM_TEMP_FOLDER)
            {
                if (Directory.Exists(LauncherPatcher.CUSTOM_TEMP_FOLDER))
                    return LauncherPatcher.CUSTOM_TEMP_FOLDER;

                Directory.CreateDirectory(LauncherPatcher.CUSTOM_TEMP_FOLDER);

                if (LauncherPatcher.CUSTOM_TEMP_FOLDER_IS_HIDDEN)
                    File.SetAttributes(LauncherPatcher.CUSTOM_TEMP_FOLDER, File.GetAttributes(LauncherPatcher.CUSTOM_TEMP_FOLDER) | FileAttributes.Hidden);

                return LauncherPatcher.CUSTOM_TEMP_FOLDER;
            }
            else
                return Path.GetTempPath();
        }

        /// <summary>
        /// Returns false when the folder does not exist or access is denied. Returns true after a
        /// recursive delete, or when the system temp path is used, in which case nothing is
        /// deleted.
        /// </summary>
        public static bool DeleteTempFolder()
        {
            if (LauncherPatcher.USE_CUSTOM_TEMP_FOLDER)
            {
                if (Directory.Exists(LauncherPatcher.CUSTOM_TEMP_FOLDER))
                {
                    try
                    {
                        Directory.Delete(LauncherPatcher.CUSTOM_TEMP_FOLDER, true);
                        return true;
                    }
                    catch (UnauthorizedAccessException)
                    { return false; }
                }
                else
                    return false;
            }
            else
                return true;
        }

        /// <summary>
        /// With overrideDst false and an existing dstFile, File.Move throws an IOException instead
        /// of replacing it.
        /// </summary>
        protected static void RenameFile(string srcFile, string dstFile, bool overrideDst)
        {
            if (overrideDst)
                if (File.Exists(dstFile))
                    File.Delete(dstFile);

            File.Move(srcFile, dstFile);
        }

        /// <summary>
        /// Any earlier file of the same name in the temp folder is deleted first, so only the
        /// latest moved copy is kept. Returns false without doing anything when srcFile is missing.
        /// </summary>
        protected static bool MoveFileToTemp(string srcFile)
        {
            if (File.Exists(srcFile))
            {
                string tempFile = LauncherPatcher.GetOrCreateTempFolder() + Path.DirectorySeparatorChar + Path.GetFileName(srcFile);

                if (File.Exists(tempFile))
                    File.Delete(tempFile);

                File.Move(srcFile, tempFile);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A failed Check for any reason, including a damaged archive, is reported as encrypted. A
        /// missing file reports false.
        /// </summary>
        public static bool IsArchiveEncrypted(string archivePath)
        {
            if (File.Exists(archivePath))
            {
                using (SevenZipExtractor extractor = new SevenZipExtractor(archivePath))
                {
                    return !extractor.Check(); //If Check fails, we need a password
                }
            }
            else
                return false;
        }

        /// <summary>
        /// A null password opens the archive without one. Returns false for a missing file or a
        /// failed check.
        /// </summary>
        public static bool CheckArchive(string archivePath, string password)
        {
            if (File.Exists(archivePath))
            {
                using (SevenZipExtractor extractor = (password != null) ? new SevenZipExtractor(archivePath, password) : new SevenZipExtractor(archivePath))
                {
                    return extractor.Check();
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Each entry is extracted on its own, so one failure marks the result partial but does not
        /// stop the rest. Only a SevenZipArchiveException escaping the loop ends the whole deploy.
        /// </summary>
        protected static int deployPatch(Stream archiveStream, string extractPath, bool IsEncrypted)
        {
            string archivePassword = null;

            if (IsEncrypted)
            {
                Console.WriteLine("Update archive is encrypted, enter the password:");
                // ReadLine returns null at end of input, and the archive is then opened without a
                // password.
                archivePassword = Console.In.ReadLine();
            }

            bool hasErrors = false;
            try
            {
                using (SevenZipExtractor extractor = (archivePassword != null) ? new SevenZipExtractor(archiveStream, archivePassword) : new SevenZipExtractor(archiveStream))
                {
                    // The trailing separator keeps a sibling such as "game2" from passing a prefix
                    // test against "game". For example, the entry "../x.dll" under "game" resolves
                    // outside "<cwd>/game/", so it is skipped and counted as an error.
                    string extractRoot = Path.GetFullPath(extractPath + Path.DirectorySeparatorChar);

                    foreach (ArchiveFileInfo file in extractor.ArchiveFileData)
                    {
                        string dstFile = extractPath + Path.DirectorySeparatorChar + file.FileName;

                        if (!Path.GetFullPath(dstFile).StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            Console.WriteLine(" - # ERROR: Archive entry points outside the install folder: " + file.FileName);
                            hasErrors = true;
                            continue;
                        }

                        Console.WriteLine(" - Extracting file: " + dstFile);

                        if (file.IsDirectory)
                        {
                            if (!Directory.Exists(dstFile))
                                Directory.CreateDirectory(dstFile);
                            continue;
                        }

                        // The entry is extracted fully into memory before anything is written, so
                        // a failure inside ExtractFile leaves the existing dstFile untouched.
                        Action extractAction = () =>
                        {
                            using (MemoryStream fileMemoryStream = new MemoryStream())
                            {
                                extractor.ExtractFile(file.Index, fileMemoryStream);
                                File.WriteAllBytes(dstFile, fileMemoryStream.ToArray());
                            }
                        };

                        try
                        {
                            extractAction();
                        }
                        catch (IOException)
                        {
                            // Frees the target name by renaming the current file to "name.tmp" and
                            // moving it into the temp folder, then extracts once more to the now
                            // free path.
                            string tempFile = dstFile + TEMP_POSTFIX;

                            if (File.Exists(dstFile))
                                RenameFile(dstFile, tempFile, true);
                            // When dstFile did not exist, tempFile is absent too, and this call
                            // only returns false.
                            MoveFileToTemp(tempFile);

                            try
                            {
                                extractAction();
                            }
                            catch (IOException againIOException)
                            {
                                Console.WriteLine(againIOException.Message);
                                Console.WriteLine(" - # ERROR: Failed to extract file to: " + dstFile);
                                hasErrors = true;
                            }
                        }
                        catch(Exception)
                        {
                            Console.WriteLine(" - # ERROR: Failed to extract file to: " + dstFile);
                            hasErrors = true;
                        }
                    }
                }

                // Any skipped or failed entry turns the result into a partial deploy, even though
                // the other files were written.
                return hasErrors ? INSTALL_CODE_DEPLOY_PARTIAL : INSTALL_CODE_DEPLOY_SUCCESS;
            }
            catch (SevenZipArchiveException szException)
            {
                // When a password was given, an archive error is taken to mean that password was
                // wrong.
                if (IsEncrypted && archivePassword != null)
                    return INSTALL_CODE_DEPLOY_INVALID_PASS;

                Console.WriteLine("Extraction Error: " + szException.Message);
                return INSTALL_CODE_DEPLOY_FAILED;
            }
        }

        /// <summary>
        /// Every path that does not reach deployPatch returns INSTALL_CODE_DOWNLOAD_FAILED after
        /// printing why.
        /// </summary>
        public static int UpdateLauncher(PRIVARONet PrivaroNet, PrireRiaManifest LauncherManifest, string deployDir)
        {
            string latestLauncher = LauncherManifest.GetLatestLauncher();
            PrireRiaVersion launcherVersion = LauncherManifest.GetVersionFromString(latestLauncher);

            if (launcherVersion != null)
            {
                // A null resource info gives a null URL through the null-conditional call, and
                // takes the "couldn't get a download link" branch.
                string downloadUrl = PrivaroNet.GetResourceInfo()?.GetLauncherVersionURL(PrivaroNet.GetHttpClient(), PrivaroNet.GetRootUrl(), launcherVersion);
                if (downloadUrl != null)
                {
                    using (Task<Stream> downloadTask = PrivaroNet.DownloadFile(downloadUrl))
                    {
                        if (downloadTask != null)
                        {
                            using (MemoryStream memStream = new MemoryStream())
                            {
                                try
                                {
                                    // Result blocks until the download finishes. A faulted task
                                    // throws here and is reported as a download failure.
                                    using (Stream downloadStream = downloadTask.Result)
                                        downloadStream.CopyTo(memStream);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Downoad error: " + ex.Message);
                                    return INSTALL_CODE_DOWNLOAD_FAILED;
                                }

                                // The encryption flag comes from the manifest version, not from
                                // inspecting the archive.
                                return deployPatch(memStream, deployDir, launcherVersion.IsEncrypted());
                            }
                        }
                        else
                            Console.WriteLine("Failed to download launcher update, is PRIVARO Net down?");
                    }
                }
                else
                    Console.WriteLine("Launcher update found (" + launcherVersion.GetVersion() + "), but we couldn't get a download link for it! Please report this to the developers.");
            }
            else
                Console.WriteLine("Couldn't get a download link for Launcher version " + latestLauncher + ". Please report this to the developers!");

            return INSTALL_CODE_DOWNLOAD_FAILED;
        }
    }
}

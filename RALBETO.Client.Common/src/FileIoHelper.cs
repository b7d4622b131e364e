/*
 * Wraps System.IO calls for the client. Most helpers catch failures, log them through the
 * LoggingService singleton and report success as a bool instead of throwing; EnsureDirectories
 * instead returns a text of failed paths. Folder creation mostly goes through
 * EnsureDirectoryWithElevatedSecured, which also grants the built-in Users group inheritable full
 * control on folders it creates. The user configuration XML file is created with defaults by
 * EnsureUserConfigExtFileExistsAsync, read into ClientSettings and ClientPaths by
 * LoadUserConfigSettings, and updated by the Persist methods, which serialize their
 * load-change-save steps on one shared lock. Several async void methods start work that callers
 * cannot await.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using log4net;
using static RALBETO.Client.Common.Extentions;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.Common
{
    public static class FileIoHelper
    {
        #region Directories

        /// <summary>
        /// Copies only the top-level files of sourceDirectory, not its subfolders, creating the
        /// destination with the Users grant if needed. A file whose name already exists at the
        /// destination is left as it is. Blank arguments or any logged exception give false; files
        /// copied before the failure stay in place.
        /// </summary>
        public static bool CopyDirectory(string sourceDirectory, string destinationDirectory)
        {
            if (string.IsNullOrWhiteSpace(sourceDirectory) || string.IsNullOrWhiteSpace(destinationDirectory))
            {
                return false;
            }

            try
            {
                if (!Directory.Exists(destinationDirectory))
                {
                    EnsureDirectoryWithElevatedSecured(destinationDirectory);
                }

                foreach (var file in Directory.EnumerateFiles(sourceDirectory))
                {
                    var fileName = Path.GetFileName(file);
                    if (!File.Exists(Path.Combine(destinationDirectory, fileName)))
                    {
                        File.Copy(file, Path.Combine(destinationDirectory, fileName));
                    }
                }

                // The forced collections run on every successful call, even one that copied
                // nothing, and block until pending finalizers finish.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Error while trying to copy direcotry at '{sourceDirectory}' to '{destinationDirectory}'.", e);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rules as CopyDirectory, but each missing file is streamed with CopyToAsync and
        /// flushed through to disk before the next one starts, so files are copied one at a time.
        /// Destination creation and file enumeration still run synchronously on the caller's
        /// thread.
        /// </summary>
        public static async Task<bool> CopyDirectoryAsync(string sourceDirectory, string destinationDirectory)
        {
            if (string.IsNullOrWhiteSpace(sourceDirectory) || string.IsNullOrWhiteSpace(destinationDirectory))
            {
                return false;
            }

            try
            {
                if (!Directory.Exists(destinationDirectory))
                {
                    EnsureDirectoryWithElevatedSecured(destinationDirectory);
                }

                foreach (var file in Directory.EnumerateFiles(sourceDirectory))
                {
                    var fileName = Path.GetFileName(file);
                    if (!File.Exists(Path.Combine(destinationDirectory, fileName)))
                    {
                        // File.Create truncates an existing file, which the File.Exists check
                        // above avoids for files present at the time of the check.
                        using (FileStream sourceStream = File.OpenRead(file))
                        {
                            using (var destinationStream = File.Create(Path.Combine(destinationDirectory, fileName)))
                            {
                                await sourceStream.CopyToAsync(destinationStream);
                                destinationStream.Flush(true);
                            }

                            sourceStream.Flush(true);
                        }
                    }
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Error while trying to copy direcotry at '{sourceDirectory}' to '{destinationDirectory}'.", e);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the create-and-grant rules of EnsureDirectoryWithElevatedSecured to a folder
        /// directly under the machine-wide common application data folder.
        /// </summary>
        [Obsolete("Dont want to hard code paths anywhere in project")]
        public static bool EnsureComAppDataDirectory(string folderName)
        {
            return EnsureDirectoryWithElevatedSecured(Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData),
                folderName));
        }

        /// <summary>
        /// Creates the client's standard folders one after another, each awaited before the next,
        /// and a failure does not stop later folders being tried. Returns the failed paths, each
        /// followed by a line break, or an empty string when all succeeded.
        /// </summary>
        public static async Task<string> EnsureDirectories()
        {
            var failedPaths = new List<string>();
            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.CommonAppDataRoot)))
            {
                failedPaths.Add(ClientPaths.Instance.CommonAppDataRoot);
            }

            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.ConfigurationDirectoryCommon)))
            {
                failedPaths.Add(ClientPaths.Instance.ConfigurationDirectoryCommon);
            }

            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.LogsOutputDirectory)))
            {
                failedPaths.Add(ClientPaths.Instance.LogsOutputDirectory);
            }

            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.AppDataRoot)))
            {
                failedPaths.Add(ClientPaths.Instance.AppDataRoot);
            }

            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.SystemSettingsDirectory)))
            {
                failedPaths.Add(ClientPaths.Instance.SystemSettingsDirectory);
            }

            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.UserSettingsDirectory)))
            {
                failedPaths.Add(ClientPaths.Instance.UserSettingsDirectory);
            }

            if (!(await EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.OutlookConfigurationDirectory)))
            {
                failedPaths.Add(ClientPaths.Instance.OutlookConfigurationDirectory);
            }

            // Unlike the others, the Outlook language folder is created hidden and without the
            // Users grant; its path depends on ClientSettings.Language at call time.
            if (!EnsureDirectory(ClientPaths.Instance.GetOutlookLanguagePath(ClientSettings.Instance.Language), true))
            {
                failedPaths.Add(ClientPaths.Instance.GetOutlookLanguagePath(ClientSettings.Instance.Language));
            }

            if (failedPaths.Count > 0)
            {
                var logger = LoggingService.Instance.GetLogger(typeof(FileIoHelper));
                var sb = new StringBuilder();
                failedPaths.ForEach((fail) =>
                {
                    sb.AppendLine(fail);
                    if (logger?.IsErrorEnabled ?? false)
                    {
                        logger.LogE("FIH:0004-0 => Message=A Directory failed to exists " +
                                    $"meaning this AppDomain does not have permissions to create " +
                                    $"create or modify the directory. " +
                                    $"Directory at path: {fail}.");
                    }
                });

                return sb.ToString();
            }

            return "";
        }

        /// <summary>
        /// Makes the folder exist with its Hidden attribute matching hidden: true hides it, false
        /// clears Hidden on an existing folder. No ACL change is made. The result is whether the
        /// folder exists at the end, so a folder that exists but could not be hidden still returns
        /// true after the error is logged.
        /// </summary>
        public static bool EnsureDirectory(string path, bool hidden = false)
        {
            try
            {
                if (hidden)
                {
                    if (Directory.Exists(path))
                    {
                        var di = new DirectoryInfo(path);
                        if (!di.Attributes.HasFlag(FileAttributes.Hidden))
                        {
                            di.Attributes |= FileAttributes.Hidden;
                        }

                        return true;
                    }

                    // For a new folder the attributes are assigned rather than combined, so the
                    // last value written is Hidden alone.
                    var info = Directory.CreateDirectory(path);
                    if (!info.Attributes.HasFlag(FileAttributes.Directory))
                    {
                        info.Attributes = FileAttributes.Directory;
                    }

                    if (!info.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        info.Attributes = FileAttributes.Hidden;
                    }

                    return info.Exists;
                }

                if (Directory.Exists(path))
                {
                    var di = new DirectoryInfo(path);
                    if (di.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        // XOR clears the flag because the check above has just confirmed it is
                        // set; other attribute bits stay unchanged.
                        di.Attributes ^= FileAttributes.Hidden;
                    }

                    return true;
                }

                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Unable to ensure directory at '{path}'.", e);
            }

            return Directory.Exists(path);
        }

        /// <summary>
        /// Creates the folder and grants the Users group full control only when it does not exist
        /// yet; an existing folder returns true without its ACL being read. The grant covers path
        /// itself, not missing parents that CreateDirectory also creates. On failure the result is
        /// whether the folder exists, so a folder created before the ACL step failed still counts
        /// as success.
        /// </summary>
        public static bool EnsureDirectoryWithElevatedSecured(string path)
        {
            if (Directory.Exists(path))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(path);
                AssignUsersFullControlToFolder(path);

                return true;
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Unable to ensure directory at '{path}'.", e);
            }

            return Directory.Exists(path);
        }

        /// <summary>
        /// Same rules as EnsureDirectoryWithElevatedSecured: the existence check runs synchronously
        /// and returns a completed task, while creation and the grant run on the thread pool.
        /// </summary>
        public static Task<bool> EnsureDirectoryWithElevatedSecuredAsync(string path)
        {
            if (Directory.Exists(path))
            {
                return Task.FromResult(true);
            }

            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(path);
                    AssignUsersFullControlToFolder(path);

                    return true;
                }
                catch (Exception e)
                {
                    LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Unable to ensure directory at '{path}'.", e);
                }

                return Directory.Exists(path);
            });
        }

        /// <summary>
        /// Adds an Allow FullControl rule for the built-in Users group, inherited by subfolders and
        /// files. The group is found by well-known SID and translated to its account name, so this
        /// works where the group name is localized. Only UnauthorizedAccessException is caught
        /// here; other failures reach the caller's handler.
        /// </summary>
        private static void AssignUsersFullControlToFolder(string path)
        {
            try
            {
                DirectorySecurity dirSecurity = Directory.GetAccessControl(path);
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                NTAccount usersAccount = (NTAccount)sid.Translate(typeof(NTAccount));

                // Explicit and inherited rules are both checked, so an identical rule inherited
                // from a parent makes the method return without writing; a rule with other rights,
                // type or inheritance flags does not count.
                foreach (FileSystemAccessRule rule in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)).OfType<FileSystemAccessRule>())
                {
                    if (rule.FileSystemRights == FileSystemRights.FullControl &&
                        rule.AccessControlType == AccessControlType.Allow &&
                        rule.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit) &&
                        rule.IdentityReference == usersAccount)
                    {
                        return;
                    }
                }

                // PropagationFlags.None lets the rule apply to the folder itself as well as
                // everything below it.
                FileSystemAccessRule usersRule = new FileSystemAccessRule(
                    usersAccount.ToString(),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                dirSecurity.AddAccessRule(usersRule);
                Directory.SetAccessControl(path, dirSecurity);
            }
            catch (UnauthorizedAccessException e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE(path + " Folder was already created by another user.", e);
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Replaces destination with a copy of source. Blank arguments return false; a missing
        /// source logs an error and returns false, leaving any existing destination untouched. Copy
        /// errors are logged, and the result is whether destination exists afterwards.
        /// </summary>
        public static bool CopyFile(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(destination))
            {
                return false;
            }

            try
            {
                // The destination is deleted only when the source exists too; if this delete
                // fails, the copy below still runs with overwrite set.
                if (File.Exists(destination) && File.Exists(source))
                {
                    File.Delete(destination);
                }
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE("Error while attempting to delete the destination file in a copy file attempt.", e);
            }

            try
            {
                if (File.Exists(source))
                {
                    File.Copy(source, destination, true);
                }
                else
                {
                    LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE("Attempt to copy a file failed becaseu the source file does not exist.");

                    return false;
                }
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Error while trying to copy file at '{source}' to '{destination}'.", e);
            }

            return File.Exists(destination);
        }

        /// <summary>
        /// Copies files given as '/'-separated paths relative to sourceBaseDirectory into
        /// destinationDirectory in parallel, dropping their folder part. For example,
        /// "docs/a/b.txt" is read from sourceBaseDirectory joined with docs, a and b.txt, and
        /// written as destinationDirectory joined with b.txt.
        /// </summary>
        public static async Task<bool> CopyFilesAsync(string sourceBaseDirectory, List<string> files, string destinationDirectory)
        {
            // The list is read before the try block, so a null list throws to the caller, while an
            // empty list returns false.
            if (sourceBaseDirectory.IsBlank() || destinationDirectory.IsBlank() || files.Count == 0)
            {
                return false;
            }

            try
            {
                if (!Directory.Exists(destinationDirectory))
                {
                    EnsureDirectoryWithElevatedSecured(destinationDirectory);
                }

                // An exception in any item surfaces as an AggregateException, is logged below and
                // makes the result false; files copied by other items stay.
                return await Task.Run(() =>
                {
                    Parallel.ForEach(files, (file) =>
                     {
                         var filePath = Path.Combine(sourceBaseDirectory, file.Replace('/', Path.DirectorySeparatorChar));
                         var copyPath = Path.Combine(destinationDirectory, file.Substring(file.LastIndexOf("/", StringComparison.Ordinal) + 1));
                         // Missing sources are skipped and existing destinations are never
                         // overwritten; entries that share a final file name map to one
                         // destination path.
                         if (!File.Exists(filePath) || File.Exists(copyPath))
                         {
                             return;
                         }

                         using (FileStream sourceStream = File.OpenRead(filePath))
                         {
                             using (var destinationStream = File.Create(copyPath))
                             {
                                 sourceStream.CopyTo(destinationStream);
                                 destinationStream.Flush(true);
                             }

                             sourceStream.Flush(true);
                         }
                     });

                    return true;
                });
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE($"Error while trying to copy direcotry at '{sourceBaseDirectory}' to '{destinationDirectory}'.", e);

                return false;
            }
        }

        /// <summary>
        /// Deletes the MySampleDocumentsRoot folder with all its contents on a pool thread. The
        /// path is read before the task starts. Every exception is swallowed and the result is only
        /// whether the folder is gone, so a missing folder returns true.
        /// </summary>
        public static Task<bool> DeleteSampleDocsUserDirectoryAsync()
        {
            var path = ClientPaths.Instance.MySampleDocumentsRoot;
            return Task.Run(() =>
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception)
                {
                }

                return !Directory.Exists(path);
            });
        }

        /// <summary>
        /// Deletes files directly in MySampleDocumentsRoot in parallel, leaving subfolders and
        /// their files. Returns true when the folder is missing or has no top-level files left,
        /// checked again after deletion, so files kept by TryDeleteFile give false.
        /// </summary>
        public static Task<bool> DeleteSampleDocsUserDirectoryContentsAsync()
        {
            var path = ClientPaths.Instance.MySampleDocumentsRoot;
            return Task.Run(() =>
            {
                try
                {
                    Parallel.ForEach(Directory.EnumerateFiles(path), TryDeleteFile);
                }
                catch (Exception)
                {
                }

                return !Directory.Exists(path) || !Directory.EnumerateFiles(path).Any();
            });
        }

        /// <summary>
        /// Here success means only that enumeration and the parallel loop finished without an
        /// exception: files skipped for an IOException still give true, while a missing folder or
        /// any other failure gives false.
        /// </summary>
        public static Task<bool> DeleteSampleDocsUserDirectoryContentsAsync(string path)
        {
            return Task.Run(() =>
            {
                try
                {
                    Parallel.ForEach(Directory.EnumerateFiles(path), TryDeleteFile);

                    return true;
                }
                catch (Exception)
                {
                }

                return false;
            });
        }

        /// <summary>
        /// Writes a default user configuration when none exists: an empty Directories element,
        /// UICulture en-US, UIRTL false and the current theme and accent names from ClientSettings.
        /// Being async void, it returns to the caller before the file is written.
        /// </summary>
        public static async void EnsureUserConfigExtFileExistsAsync(ILog logger)
        {
            var configFilePath = ClientPaths.Instance.UserConfigurationFilePath;
            if (File.Exists(configFilePath))
            {
                return;
            }

            logger.LogI("FIH:0005-0 => Message=Creating the DorrelorUsrConfigExt.xml file to store the current applications configurable directories.");
            await Task.Run(() =>
            {
                var config = new XElement("ObviVanUserConfigurationExtension");
                config.Add(new XElement("Directories"));
                config.Add(new XElement("UICulture", "en-US"));
                config.Add(new XElement("UIRTL", "false"));
                config.Add(new XElement("DefaultAppTheme", ClientSettings.Instance.CurrentAppThemeName));
                config.Add(new XElement("DefaultAccentColor", ClientSettings.Instance.CurrentAccentColorName));
                // The settings folder is created first so Save has a folder to write into; this
                // write does not take UserConfigLock.
                Directory.CreateDirectory(ClientPaths.Instance.UserSettingsDirectory);
                config.Save(configFilePath);
            });
        }

        /// <summary>
        /// This method will load and verify the user configuration settings.
        /// <para/>
        /// This will be used for things like changing the directory locations loaded at start for where the users 
        /// will be directed to store and locate either <seealso cref="ClientPaths.SetUserSelectedSavedProjectsPath"/> 
        /// saved project data, or  <seealso cref="ClientPaths.SetUserSelectedDocumentsPath"/> 
        /// files such as master templates or javascript data.
        /// <para/>
        /// This does not manage the user credentials or other system settings. To persist any user settings use:
        /// <seealso cref="PersistUserSelectedDirectoryAsync"/>, and to load those user settings use the methods below.
        /// </summary>
        /// <returns>If the settings exists and all files are valid returns true.</returns>
        public static bool LoadUserConfigSettings()
        {
            var logger = LoggingService.Instance.GetLogger(typeof(FileIoHelper));
            // Returns false only when the file exists but has no child elements, which includes a
            // file that could not be read or parsed; a missing file starts creation of the
            // defaults and returns true.
            if (File.Exists(ClientPaths.Instance.UserConfigurationFilePath))
            {
                logger.LogI("Loading Configuration from file");
                XElement userConfig;
                try
                {
                    userConfig = XElement.Load(ClientPaths.Instance.UserConfigurationFilePath);
                }
                catch (Exception)
                {
                    // A file that is locked or not well-formed XML is reported like an empty one.
                    userConfig = new XElement("ObviVanUserConfigurationExtension");
                }

                if (!userConfig.HasElements)
                {
                    logger.LogE($"FIH:0007-0 => Message=Could not load the application settings file at path: {ClientPaths.Instance.UserConfigurationFilePath}");

                    return false;
                }

                var cultureElement = userConfig.Element("UICulture");
                if (cultureElement != null)
                {
                    // An empty UICulture element reads as an empty string and is passed to
                    // SetLanguage like any other value.
                    var culture = (string)cultureElement;
                    if (ClientSettings.Instance.Language != culture)
                    {
                        ClientSettings.Instance.SetLanguage(culture);
                    }
                }

                var rtlElement = userConfig.Element("UIRTL");
                if (rtlElement != null)
                {
                    // The explicit bool conversion accepts values such as true, false, 1 or 0;
                    // other text throws out of this method, since nothing here catches it.
                    ClientSettings.Instance.SetRtl((bool)rtlElement);
                }

                var appTheme = userConfig.Element("DefaultAppTheme");
                if (appTheme != null)
                {
                    var theme = (string)appTheme;
                    if (ClientSettings.Instance.CurrentAppThemeName != theme)
                    {
                        ClientSettings.Instance.CurrentAppThemeName = theme;
                    }
                }

                var accentColor = userConfig.Element("DefaultAccentColor");
                if (accentColor != null)
                {
                    var accent = (string)accentColor;
                    if (ClientSettings.Instance.CurrentAccentColorName != accent)
                    {
                        ClientSettings.Instance.CurrentAccentColorName = accent;
                    }
                }

                // Descendants finds Directory elements at any depth, not only under Directories;
                // when a name appears more than once, the last one read wins.
                var directoryElements = userConfig.Descendants("Directory");
                foreach (var directoryElement in directoryElements)
                {
                    var nameAttrib = directoryElement.Attribute("name");
                    var pathAttrib = directoryElement.Attribute("path");

                    var key = nameAttrib.GetValue();
                    var val = pathAttrib.GetValue();
                    // Entries whose name or path is blank are skipped, and names other than the
                    // two below are ignored.
                    if (key.IsBlank() || val.IsBlank())
                    {
                        continue;
                    }

                    switch (key)
                    {
                        case "GSavedProjects":
                            {
                                ClientPaths.Instance.SetUserSelectedSavedProjectsPath(val.Trim());
                                // The folder creation is started without being awaited, so loading
                                // continues and its result is not checked.
                                EnsureDirectoryWithElevatedSecuredAsync(ClientPaths.Instance.MySavedProjectsRoot);
                            }
                            break;

                        case "MyDocuments":
                            {
                                ClientPaths.Instance.SetUserSelectedDocumentsPath(val.Trim());
                            }
                            break;
                    }
                }

                return true;
            }

            // ClientSettings keeps its current values; the new file holds those same values once
            // written.
            EnsureUserConfigExtFileExistsAsync(logger);

            return true;
        }

        /// <summary>
        /// Empties directoryPath by deleting it with its contents and creating it again. A failed
        /// delete returns false with nothing created; otherwise the result is whether the folder
        /// exists, so a missing folder is simply created.
        /// </summary>
        public static bool OverwriteDirectory(string directoryPath)
        {
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE("Error while attempting to delete a directory in an directory overwrite attempt.", e);

                return false;
            }

            try
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                else
                {
                    LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE("Attempt to delete a directory in a directory overwrite attempt failed.");
                }
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE("Attempt to copy a file failed becaseu the source file does not exist.", e);
            }

            return Directory.Exists(directoryPath);
        }

        /// <summary>
        /// Writes encryptedContent to ProxySetupFile, replacing any earlier content, after creating
        /// its parent folder with the Users grant if needed. Write errors are not caught here and
        /// reach the caller.
        /// </summary>
        public static void PersistProxyFile(string encryptedContent)
        {
            var proxyFile = ClientPaths.Instance.ProxySetupFile;
            var proxyDir = Path.GetDirectoryName(ClientPaths.Instance.ProxySetupFile);
            if (proxyDir != null && !proxyDir.IsBlank() && !Directory.Exists(proxyDir))
            {
                EnsureDirectoryWithElevatedSecured(proxyDir);
            }

            File.WriteAllText(proxyFile, encryptedContent);
        }

        // The Persist* methods load, change and save the one user configuration file in turn, so that none loses another's change.
        private static readonly object UserConfigLock = new object();

        /// <summary>
        /// Stores the accent name in the existing configuration file on a pool thread;
        /// SetElementValue updates DefaultAccentColor, adds it when absent, and removes it when
        /// accent is null. Nothing is written when the file does not exist. Being async void, the
        /// call returns before the save finishes.
        /// </summary>
        public static async void PersistUserAccentColorAsync(string accent)
        {
            var logger = LoggingService.Instance.GetLogger(typeof(FileIoHelper));
            if (File.Exists(ClientPaths.Instance.UserConfigurationFilePath))
            {
                logger.LogI("Persisting User Theme to user configuration xml file.");
                try
                {
                    await Task.Run(() =>
                    {
                        lock (UserConfigLock)
                        {
                            var config = XElement.Load(ClientPaths.Instance.UserConfigurationFilePath);
                            config.SetElementValue("DefaultAccentColor", accent);
                            config.Save(ClientPaths.Instance.UserConfigurationFilePath);
                        }
                    });
                }
                catch (Exception e)
                {
                    logger.LogE("Error while trying to persist the user configuration.", e);
                }
            }
        }

        /// <summary>
        /// Same steps as PersistUserAccentColorAsync for DefaultAppTheme, including removal of the
        /// element when theme is null.
        /// </summary>
        public static async void PersistUserAppThemeAsync(string theme)
        {
            var logger = LoggingService.Instance.GetLogger(typeof(FileIoHelper));
            if (File.Exists(ClientPaths.Instance.UserConfigurationFilePath))
            {
                logger.LogI("Persisting User Theme to user configuration xml file.");
                try
                {
                    await Task.Run(() =>
                    {
                        lock (UserConfigLock)
                        {
                            var config = XElement.Load(ClientPaths.Instance.UserConfigurationFilePath);
                            config.SetElementValue("DefaultAppTheme", theme);
                            config.Save(ClientPaths.Instance.UserConfigurationFilePath);
                        }
                    });
                }
                catch (Exception e)
                {
                    logger.LogE("Error while trying to persist the user configuration.", e);
                }
            }
        }

        /// <summary>
        /// Stores the path for the directories that have been selected by the user to store and load items from. 
        /// <para/>
        /// This data is stored into the user configuration settings space, see 
        /// <seealso cref="ClientPaths.UserConfigurationFilePath"/>.
        /// </summary>
        /// <param name="obvivanSavedProjectsDirectory">The path where the obvivan .dorrelor files will be stored.</param>
        /// <param name="obvivanTemplatesDirectory">The path where the obvivan template files must go.</param>
        public static async void PersistUserSelectedDirectoryAsync(string obvivanSavedProjectsDirectory = "",
            string obvivanTemplatesDirectory = "")
        {
            // A blank argument leaves its stored entry unchanged; only non-blank paths are
            // written.
            if (obvivanSavedProjectsDirectory.IsBlank() && obvivanTemplatesDirectory.IsBlank())
            {
                return;
            }

            try
            {
                await Task.Run(() =>
                {
                    lock (UserConfigLock)
                    {
                        // The file is checked inside the lock; a missing file means neither the
                        // file nor ClientPaths is updated.
                        if (!File.Exists(ClientPaths.Instance.UserConfigurationFilePath))
                        {
                            return;
                        }

                        var userConfig = XElement.Load(ClientPaths.Instance.UserConfigurationFilePath);
                        // A file without a Directories element gets one, so the null check that
                        // follows always passes.
                        var directories = userConfig.Element("Directories");
                        if (directories == null)
                        {
                            userConfig.Add(new XElement("Directories"));
                            directories = userConfig.Element("Directories");
                        }

                        if (directories != null)
                        {
                            var subPathUpdated = false;
                            var mydocsUpdated = false;
                            // Only direct children of Directories are searched, and every entry
                            // with a matching name is rewritten, so duplicates all get the new
                            // path. Paths are stored untrimmed, while LoadUserConfigSettings trims
                            // them when reading.
                            foreach (var directory in directories.Elements("Directory"))
                            {
                                if (!obvivanSavedProjectsDirectory.IsBlank() && directory.Attribute("name").GetValue() == "GSavedProjects")
                                {
                                    directory.SetAttributeValue("path", obvivanSavedProjectsDirectory);
                                    subPathUpdated = true;
                                    ClientPaths.Instance.SetUserSelectedSavedProjectsPath(obvivanSavedProjectsDirectory);
                                }

                                if (!obvivanTemplatesDirectory.IsBlank() && directory.Attribute("name").GetValue() == "MyDocuments")
                                {
                                    directory.SetAttributeValue("path", obvivanTemplatesDirectory);
                                    mydocsUpdated = true;
                                    ClientPaths.Instance.SetUserSelectedDocumentsPath(obvivanTemplatesDirectory);
                                }
                            }

                            // A name with no existing entry gets a new one appended; ClientPaths
                            // is updated in memory either way.
                            if (!obvivanSavedProjectsDirectory.IsBlank() && !subPathUpdated)
                            {
                                directories.Add(new XElement("Directory",
                                    new XAttribute("name", "GSavedProjects"),
                                    new XAttribute("path", obvivanSavedProjectsDirectory)));
                                ClientPaths.Instance.SetUserSelectedSavedProjectsPath(obvivanSavedProjectsDirectory);
                            }

                            if (!obvivanTemplatesDirectory.IsBlank() && !mydocsUpdated)
                            {
                                directories.Add(new XElement("Directory",
                                    new XAttribute("name", "MyDocuments"),
                                    new XAttribute("path", obvivanTemplatesDirectory)));
                                ClientPaths.Instance.SetUserSelectedDocumentsPath(obvivanTemplatesDirectory);
                            }

                            userConfig.Save(ClientPaths.Instance.UserConfigurationFilePath);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                LoggingService.Instance.GetLogger(typeof(FileIoHelper)).LogE("Error while trying to persist the user configuration.", e);
            }
        }

        /// <summary>
        /// Only IOException, such as a file in use, is ignored; other errors like
        /// UnauthorizedAccessException propagate to the caller. A file that does not exist raises
        /// no error in File.Delete.
        /// </summary>
        public static void TryDeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (IOException)
            {
            }
        }

        #endregion
    }
}

/*
 * Builds the app's folder layout under the user's Documents folder and creates it: a workspace
 * named AlvoLio holding named subfolders such as Notes, and a bundle for each note. Each Get
 * method joins its name to the path from the next method down (GetAssets to GetBundle to
 * GetDirectory to GetWorkspace) and creates the folder if it is missing. A failure is logged and
 * the path is still returned, so a returned path may not exist. ResetWorkspace brings a workspace
 * found under application data into the current one through MoveWorkspace; the last two methods
 * check or grant folder access rules.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using AlvoLio.Debug;
using AlvoLio.Entity;
using IO = System.IO;

namespace AlvoLio.Storage
{
    public class DirectoryHelper
    {
        public static readonly string NameWorkspace = "AlvoLio";

        public static readonly string NameExports = "Exports";

        public static readonly string NameNotes = "Notes";

        public static readonly string NameLogs = "Logs";

        private DirectoryHelper() { }

        /// <summary>
        /// Returns a fixed directory as the default path for synchronization
        /// </summary>
        /// <returns></returns>
        public static string GetSynchronizationFolder()
        {
            // Returns the bare name AlvoLio, not a path under Documents.
            return NameWorkspace;
        }

        /// <summary>
        /// Retrieves a new directory with a different name.
        /// </summary>
        /// <returns></returns>
        public static string GetRandom()
        {
            // The x specifier writes an integer in lowercase hex, so a value of 255 names the
            // folder ff; two calls that get the same value share one folder.
            return GetDirectory(string.Format("{0:x}", Helper.DateTimeHelper.Current()));
        }

        /// <summary>
        /// Gets the bundle folder of the note.
        /// </summary>
        /// <param name="noteEntity"></param>
        /// <returns></returns>
        public static string GetBundle(NoteEntity noteEntity)
        {
            // The bundle sits directly in Notes, named from the note's Identifier combined with
            // Extensions.TEXT_BUNDLE; GetDirectory has already created Notes itself.
            var bundlePath = IO.Path.Combine(GetDirectory(NameNotes), noteEntity.Identifier.Combine(Extensions.TEXT_BUNDLE));

            if (!IO.Directory.Exists(bundlePath))
            {
                try
                {
                    var directoryInfo = IO.Directory.CreateDirectory(bundlePath);
                    // Logs the outcome of creation; a thrown error is logged below, and the path
                    // is returned either way.
                    Logs.Print($"Create directory, path is exists? {directoryInfo.Exists}");
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return bundlePath;
        }

        /// <summary>
        /// Gets the assets folder of the note.
        /// </summary>
        /// <param name="noteEntity"></param>
        /// <returns></returns>
        public static string GetAssets(NoteEntity noteEntity)
        {
            // Calling GetBundle first creates any missing level of the chain (workspace, Notes,
            // bundle) before assets is added.
            var assetsPath = IO.Path.Combine(GetBundle(noteEntity), "assets");

            if (!IO.Directory.Exists(assetsPath))
            {
                try
                {
                    var directoryInfo = IO.Directory.CreateDirectory(assetsPath);
                    Logs.Print($"Create directory, path is exists? {directoryInfo.Exists}");
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return assetsPath;
        }

        /// <summary>
        /// Get a directory under My Documents.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetDirectory(string name)
        {
            // CreateDirectory also makes any missing parent, so name may itself be a relative
            // nested path.
            var directoryPath = IO.Path.Combine(GetWorkspace(), name);

            if (!IO.Directory.Exists(directoryPath))
            {
                try
                {
                    var directoryInfo = IO.Directory.CreateDirectory(directoryPath);
                    Logs.Print($"Create directory, path is exists? {directoryInfo.Exists}");
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return directoryPath;
        }

        /// <summary>
        /// 将应用数据目录中的旧工作区迁移到当前工作区，并删除旧数据库文件。
        /// </summary>
        public static void ResetWorkspace()
        {
            // Looks for a workspace under the user's application data folder; nothing happens
            // unless both that folder and the database file named by DatabaseHelper.Name are
            // there.
            var path = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), NameWorkspace);
            if (IO.Directory.Exists(path))
            {
                var databasePath = IO.Path.Combine(path, Database.DatabaseHelper.Name);
                if (IO.File.Exists(databasePath))
                {
                    var workspace = GetWorkspace();
                    try
                    {
                        // An error part way through is logged and swallowed, and the finally check
                        // then decides whether the old database may be removed.
                        MoveWorkspace(path, workspace);
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }
                    finally
                    {
                        // The old database goes only once the workspace holds a whole copy of it.
                        var copied = new IO.FileInfo(IO.Path.Combine(workspace, Database.DatabaseHelper.Name));
                        // Equal length is the only check, so a copy of the same size counts as
                        // whole; every other file in the old folder is left in place.
                        if (copied.Exists && copied.Length == new IO.FileInfo(databasePath).Length)
                        {
                            try { IO.File.Delete(databasePath); } catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the workspace directory.
        /// </summary>
        /// <returns></returns>
        public static string GetWorkspace()
        {
            // SpecialFolder.Personal is the user's Documents folder on Windows, so the workspace
            // is Documents\AlvoLio.
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var workspacePath = IO.Path.Combine(documents, NameWorkspace);

            if (!IO.Directory.Exists(workspacePath))
            {
                try
                {
                    var directoryInfo = IO.Directory.CreateDirectory(workspacePath);
                    Logs.Print($"Create directory, path is exists? {directoryInfo.Exists}");
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return workspacePath;
        }

        /// <summary>
        /// Move the entire workspace directory。
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="destination"></param>
        public static void MoveWorkspace(string workspace, string destination)
        {
            if (!IO.Directory.Exists(destination))
            {
                try
                {
                    var directoryInfo = IO.Directory.CreateDirectory(destination);
                    Logs.Print($"Create directory, destination is exists? {directoryInfo.Exists}");
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            // Files and folders are listed up front, so entries added during the copy are not
            // seen; this method deletes nothing itself.
            var files = IO.Directory.GetFiles(workspace, "*", IO.SearchOption.AllDirectories);
            var directories = IO.Directory.GetDirectories(workspace, "*", IO.SearchOption.AllDirectories);

            var entries = files.Concat(directories).ToArray();
            foreach (var item in entries)
            {
                // The target keeps the relative path. With workspace C:\Old\AlvoLio and
                // destination C:\Docs\AlvoLio, the entry C:\Old\AlvoLio\Notes\a.md becomes
                // Notes\a.md and then C:\Docs\AlvoLio\Notes\a.md.
                var target = IO.Path.Combine(destination, item.Replace(workspace, string.Empty).TrimStart(IO.Path.DirectorySeparatorChar));
                var attribute = IO.File.GetAttributes(item);
                // Folder entries are only created, which carries empty folders over too. Each file
                // needs its parent made first, because all files come before all folders in
                // entries.
                if (attribute.HasFlag(IO.FileAttributes.Directory))
                {
                    try
                    {
                        var directoryInfo = IO.Directory.CreateDirectory(target);
                        Logs.Print($"Create directory, destination is exists? {directoryInfo.Exists}");
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }
                }
                else
                {
                    var parent = IO.Path.GetDirectoryName(target);
                    Logs.Print($"parent is {parent}");
                    try
                    {
                        var directoryInfo = IO.Directory.CreateDirectory(parent);
                        Logs.Print($"Create directory, destination is exists? {directoryInfo.Exists}");
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }
                    Helper.IO.Copy(item, target);
                }
            }
        }

        /// <summary>
        /// Gets the installation path of the software.
        /// </summary>
        /// <returns></returns>
        public static string GetInstallLocation()
        {
            // Uses the executing assembly's own file location, so the result is the folder that
            // holds this assembly.
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Check operation permissions.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static bool HasOperationPermission(string folder)
        {
            var currentUserIdentity = IO.Path.Combine(Environment.UserDomainName, Environment.UserName);
            var accessControl = IO.Directory.GetAccessControl(folder);
            // Includes both explicit and inherited rules, resolved to account names.
            var accessRules = accessControl.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)).OfType<FileSystemAccessRule>().ToList();
            var originCheck = accessRules.Where(rule => rule.IdentityReference.Value == currentUserIdentity).ToList();
            // Returns true unless an explicit Deny rule names this exact account. No Allow rule is
            // required, and rules for groups the user belongs to do not match the name and are not
            // counted.
            return !originCheck.Any(access => access.AccessControlType == AccessControlType.Deny);
        }

        /// <summary>
        /// Grants folder permissions for the specified system user account
        /// </summary>
        /// <param name="DirectoryName"></param>
        /// <param name="UserAccount"></param>
        /// <param name="UserRights"></param>
        /// <param name="AccessType"></param>
        public void AddUsersAndPermissions(string DirectoryName, string UserAccount, System.Security.AccessControl.FileSystemRights UserRights, AccessControlType AccessType)
        {
            var di = new IO.DirectoryInfo(DirectoryName);
            var ds = di.GetAccessControl();
            // The rule applies to the folder and is inherited by its subfolders and files;
            // PropagationFlags.None keeps it on the folder itself as well.
            var rule = new FileSystemAccessRule(
                UserAccount,
                UserRights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessType
            );

            ds.AddAccessRule(rule);

            // The new rule takes effect only once the changed descriptor is written back to the
            // folder.
            di.SetAccessControl(ds);
        }
    }
}

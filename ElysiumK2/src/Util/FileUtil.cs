using System;
using System.IO;
using System.IO.Compression;

namespace Elysium.K2.Util
{
    public class FileUtil
    {
        public static string AsRelativePath(string basePath, string absPath)
        {
            // The trailing separator stops base C:\a from matching C:\ab and keeps the result free
            // of a leading separator, e.g. base C:\a and C:\a\b\c.txt give b\c.txt. One given with
            // the base, as in C:\a\ or a drive root, is trimmed first.
            basePath = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            absPath = Path.GetFullPath(absPath);

            // Case is ignored, as Windows paths are case-insensitive.
            if (!absPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException($"path {absPath} is not under {basePath}");
            }
            string ret = absPath.Substring(basePath.Length);
            if (Path.Combine(basePath, absPath) != absPath) {
                throw new ArgumentException("invalid path {0}", absPath);
            }
            return ret;
        }

        public static bool LooksLikeZip(FileInfo file)
        {
            return LooksLikeZip(file.Extension);
        }

        public static bool LooksLikeZip(string extension)
        {
            return extension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase);
        }

        public static void SecureDelete(DirectoryInfo dir)
        {
            // Read-only entries would make the recursive delete fail, so they are cleared first;
            // errors here are swallowed and Delete reports any real problem.
            try {
                RemoveReadOnlyAttribute(dir);
            }
            catch (Exception) { } // clear read-only attribute for all file to make delete in next statement work
            dir.Delete(true);
        }

        public static void RemoveReadOnlyAttribute(FileInfo file)
        {
            if (file.IsReadOnly) file.IsReadOnly = false;
        }

        public static void RemoveReadOnlyAttribute(DirectoryInfo dir)
        {
            if ((dir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                // This replaces every attribute of the directory, not only the read-only flag.
                dir.Attributes = FileAttributes.Normal;
            }
            foreach (var file in dir.GetFiles()) {
                RemoveReadOnlyAttribute(file);
            }
            foreach (var subDir in dir.GetDirectories()) {
                RemoveReadOnlyAttribute(subDir);
            }
        }
    }
}

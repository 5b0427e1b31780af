/*
 * Finds loose message files (extension .eml, .emlx or .wdseml, in any letter case) in a folder and
 * reports whether any exist, their sorted list, their count, their total size, and a recursive
 * count over a whole tree. The recursive count hands folders recognised as Maildir roots to
 * MaildirMailboxReader and counts loose files elsewhere. The folder-level methods catch
 * file-system errors and fall back to false, an empty list or the total reached so far.
 */
namespace MBoxToPstConverter
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    internal static class EmlFolderReader
    {
        public static bool IsMessageFile(string path)
        {
            // A path without an extension gives an empty string here, so it is not a message file.
            string ext = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
            return ext == ".eml" || ext == ".emlx" || ext == ".wdseml";
        }

        /// <summary>
        /// Looks only at files directly in the folder, not in subfolders, and returns at the first
        /// match.
        /// </summary>
        public static bool HasDirectMessages(string directory)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory)) return false;
                string[] files = Directory.GetFiles(directory);
                for (int i = 0; i < files.Length; i++)
                {
                    if (IsMessageFile(files[i])) return true;
                }
            }
            catch { }
            return false;
        }

        public static string[] ListDirectMessageFiles(string directory)
        {
            List<string> result = new List<string>();
            try
            {
                if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory)) return result.ToArray();
                string[] files = Directory.GetFiles(directory);
                for (int i = 0; i < files.Length; i++)
                {
                    if (IsMessageFile(files[i])) result.Add(files[i]);
                }
                // Case-insensitive ordinal sorting gives the same order however the file system
                // enumerates entries.
                result.Sort(StringComparer.OrdinalIgnoreCase);
            }
            catch { }
            return result.ToArray();
        }

        public static int CountDirect(string directory)
        {
            return ListDirectMessageFiles(directory).Length;
        }

        /// <summary>
        /// A failure in one subtree is caught at that level, so that subtree adds only what it had
        /// counted before the error.
        /// </summary>
        public static int CountTree(string directory)
        {
            int total = 0;
            try
            {
                if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory)) return 0;
                // A Maildir root is counted by the Maildir reader instead of by extension, but the
                // loop below still descends into all of its subdirectories.
                if (MaildirMailboxReader.IsMaildirRoot(directory))
                {
                    total += MaildirMailboxReader.CountMessageFiles(directory);
                }
                else
                {
                    total += CountDirect(directory);
                }
                string[] dirs = Directory.GetDirectories(directory);
                for (int i = 0; i < dirs.Length; i++) total += CountTree(dirs[i]);
            }
            catch { }
            return total;
        }

        public static long GetDirectSizeBytes(string directory)
        {
            long total = 0;
            try
            {
                string[] files = ListDirectMessageFiles(directory);
                for (int i = 0; i < files.Length; i++)
                {
                    // Each file is read separately, so a file that vanished or cannot be read adds
                    // nothing instead of ending the sum.
                    try { total += new FileInfo(files[i]).Length; } catch { }
                }
            }
            catch { }
            return total;
        }
    }
}

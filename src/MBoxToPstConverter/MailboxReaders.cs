/*
 * Turns mailbox sources into a series of single-message temporary .eml files handed to a callback,
 * and picks text encodings for loading such files. MbxAsposeSequentialReader parses an mbox file
 * with the Aspose reader and saves each message; MaildirMailboxReader walks Maildir folder trees
 * and copies each message file. Both pass the callback an MboxEmailBlock holding a running message
 * number and the temp path, and they stop as soon as the callback returns false. MimeEncoding
 * finds a charset parameter in the leading bytes of raw MIME and sets it as the preferred text
 * encoding in Aspose load options.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email;
using Aspose.Email.Storage.Mbox;
namespace MBoxToPstConverter
{
    internal static class MimeEncoding
    {
        /// <summary>
        /// ISO-8859-1 maps each byte 0-255 to the character with the same code, so bytes survive a
        /// round trip through a string unchanged.
        /// </summary>
        private static Encoding _bytePreserving;
        public static Encoding BytePreserving
        { get { if (_bytePreserving == null) _bytePreserving = Encoding.GetEncoding("iso-8859-1"); return _bytePreserving; } }
        public static EmlLoadOptions CreateLoadOptions() { return new EmlLoadOptions(); }
            /// <summary>
            /// Any failure during detection leaves the options at their defaults instead of failing
            /// the load.
            /// </summary>
            public static EmlLoadOptions CreateLoadOptions(byte[] rawMime)
            { EmlLoadOptions opt = new EmlLoadOptions(); try { Encoding enc = DetectPreferredEncoding(rawMime); if (enc != null) opt.PrefferedTextEncoding = enc; } catch {} return opt; }
            /// <summary>
            /// Reads only the first 16 KB of the file for detection; an empty or missing path gives
            /// default options.
            /// </summary>
            public static EmlLoadOptions CreateLoadOptionsFromFile(string path)
            { EmlLoadOptions opt = new EmlLoadOptions(); try { if (string.IsNullOrEmpty(path) || !File.Exists(path)) return opt; byte[] head = ReadHead(path, 16384); Encoding enc = DetectPreferredEncoding(head); if (enc != null) opt.PrefferedTextEncoding = enc; } catch {} return opt; }
        public static string BytesToPreservingString(byte[] data)
        { if (data == null || data.Length == 0) return string.Empty; return BytePreserving.GetString(data); }
        public static byte[] PreservingStringToBytes(string text)
        { return BytePreserving.GetBytes(text ?? string.Empty); }
            /// <summary>
            /// Loops because Read may return fewer bytes than asked for; if the file ends early,
            /// the buffer is trimmed to the bytes actually read.
            /// </summary>
            private static byte[] ReadHead(string path, int maxBytes)
            { using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) { int len = (int)Math.Min(maxBytes, Math.Max(0L, fs.Length)); byte[] buf = new byte[len]; int read = 0; while (read < len) { int n = fs.Read(buf, read, len - read); if (n <= 0) break; read += n; } if (read == len) return buf; byte[] cut = new byte[read]; Buffer.BlockCopy(buf, 0, cut, 0, read); return cut; } }
            private static Encoding DetectPreferredEncoding(byte[] raw)
            { if (raw == null || raw.Length == 0) return null; int take = Math.Min(raw.Length, 16384); string ascii = BytePreserving.GetString(raw, 0, take); string charset = ExtractCharset(ascii); if (string.IsNullOrEmpty(charset)) return null; return TryGetEncoding(charset); }
            /// <summary>
            /// Case-insensitive and multiline, the pattern takes the first charset= value anywhere
            /// in the text, quoted or not: Content-Type: text/plain; charset="gbk" yields gbk.
            /// </summary>
            private static string ExtractCharset(string headersText)
            { if (string.IsNullOrEmpty(headersText)) return string.Empty; Match m = Regex.Match(headersText, "(?im)\\bcharset\\s*=\\s*[\"']?([^;\\s\"'\\r\\n]+)"); if (!m.Success) return string.Empty; return (m.Groups[1].Value ?? string.Empty).Trim().Trim('"', '\''); }
            /// <summary>
            /// Rewrites some common aliases before the lookup: utf8 to utf-8, the ks_c_5601 forms
            /// to euc-kr, gb2312 and gbk to gb18030, and windows-31j, cp932 and ms932 to shift_jis.
            /// A name the runtime rejects gives null.
            /// </summary>
            private static Encoding TryGetEncoding(string charset)
            { if (string.IsNullOrEmpty(charset)) return null; string name = charset.Trim(); try { if (string.Equals(name, "utf8", StringComparison.OrdinalIgnoreCase)) name = "utf-8"; if (string.Equals(name, "ks_c_5601-1987", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "ks_c_5601", StringComparison.OrdinalIgnoreCase)) name = "euc-kr"; if (string.Equals(name, "gb2312", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "gbk", StringComparison.OrdinalIgnoreCase)) name = "gb18030"; if (string.Equals(name, "windows-31j", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "cp932", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "ms932", StringComparison.OrdinalIgnoreCase)) name = "shift_jis"; return Encoding.GetEncoding(name); } catch { return null; } }
    }

    internal static class MbxAsposeSequentialReader
    {
        /// <summary>
        /// Returns true when the callback stopped reading or at least one message was handed over.
        /// Returns false for bad arguments, when no message got through, or when reading throws,
        /// even after earlier messages were handed over.
        /// </summary>
        public static bool TryReadAll(string path, Func<MboxEmailBlock, bool> onBlock)
        {
            if (onBlock == null || string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
            // Offset carries this message count, not a byte position in the file.
            int seq = 0;
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (MboxrdStorageReader reader = new MboxrdStorageReader(fs, false))
                {
                    MailMessage msg;
                    while ((msg = reader.ReadNextMessage()) != null)
                    {
                        // Each message gets a fresh GUID-named file; once the callback has
                        // accepted the path, this method does not delete it.
                        string prepared = Path.Combine(Path.GetTempPath(), "mbxseq_" + Guid.NewGuid().ToString("N") + ".eml");
                        try
                        {
                            msg.Save(prepared, new EmlSaveOptions(MailMessageSaveType.EmlFormat));
                            // A false return from the callback stops reading at once; the message
                            // was handed over, so no other reader starts.
                            if (!onBlock(new MboxEmailBlock { Offset = seq, PreparedEmlPath = prepared })) return true;
                            seq++;
                        }
                        catch
                        { try { if (File.Exists(prepared)) File.Delete(prepared); } catch {} }
                    }
                }
            }
            catch { return false; }
            return seq > 0;
        }

        /// <summary>
        /// Opens the file and parses only the first message; any error counts as no.
        /// </summary>
        public static bool CanReadAtLeastOne(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (MboxrdStorageReader reader = new MboxrdStorageReader(fs, false))
                    return reader.ReadNextMessage() != null;
            }
            catch { return false; }
        }
    }

    internal static class MaildirMailboxReader
    {
        /// <summary>
        /// A store is any directory that has both cur and new subfolders; a tmp folder is not
        /// required.
        /// </summary>
        public static bool IsMaildirRoot(string path)
        { try { if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) return false; string cur = Path.Combine(path, "cur"); string newDir = Path.Combine(path, "new"); return Directory.Exists(cur) && Directory.Exists(newDir); } catch { return false; } }
        public static bool HasAnyMessageFile(string root)
        { try { foreach (string store in EnumerateMaildirStores(root)) { foreach (string sub in new[] { "cur", "new" }) { string dir = Path.Combine(store, sub); if (!Directory.Exists(dir)) continue; if (Directory.GetFiles(dir).Length > 0) return true; } } } catch {} return false; }
        public static int CountMessageFiles(string root)
        { int count = 0; try { foreach (string store in EnumerateMaildirStores(root)) { foreach (string sub in new[] { "cur", "new" }) { string dir = Path.Combine(store, sub); if (!Directory.Exists(dir)) continue; count += Directory.GetFiles(dir).Length; } } } catch {} return count; }
        /// <summary>
        /// Files whose size can't be read are left out, and an error during the walk returns the
        /// total reached so far.
        /// </summary>
        public static long GetTotalSizeBytes(string root)
        { long total = 0L; try { foreach (string store in EnumerateMaildirStores(root)) { foreach (string sub in new[] { "cur", "new" }) { string dir = Path.Combine(store, sub); if (!Directory.Exists(dir)) continue; foreach (string file in Directory.GetFiles(dir)) { try { total += new FileInfo(file).Length; } catch {} } } } } catch {} return total; }
        /// <summary>
        /// Numbers messages across all stores in walk order, with cur before new and files in each
        /// folder sorted by name ignoring case. A folder that can't be listed counts as empty, and
        /// a file that fails to copy or whose callback throws is skipped after its temp copy is
        /// removed.
        /// </summary>
        public static void ReadEmailBlocks(string maildirRoot, Func<MboxEmailBlock, bool> onBlock)
        { if (onBlock == null) return; long offset = 0L; foreach (string store in EnumerateMaildirStores(maildirRoot)) { foreach (string sub in new[] { "cur", "new" }) { string dir = Path.Combine(store, sub); if (!Directory.Exists(dir)) continue; string[] files = new string[0]; try { files = Directory.GetFiles(dir); } catch {} Array.Sort(files, StringComparer.OrdinalIgnoreCase); foreach (string file in files) { string prepared = Path.Combine(Path.GetTempPath(), "maildir_" + Guid.NewGuid().ToString("N") + ".eml"); try { File.Copy(file, prepared, true); if (!onBlock(new MboxEmailBlock { Offset = offset, PreparedEmlPath = prepared })) return; offset++; } catch { try { if (File.Exists(prepared)) File.Delete(prepared); } catch {} } } } } }
        /// <summary>
        /// Walks breadth-first from root and lazily yields every directory that qualifies as a
        /// store, nested ones included. Subfolders named tmp are not entered, and the
        /// case-insensitive seen set keeps the same path from being visited twice.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> EnumerateMaildirStores(string root)
        { if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root)) yield break; var queue = new System.Collections.Generic.Queue<string>(); queue.Enqueue(root); var seen = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase); while (queue.Count > 0) { string current = queue.Dequeue(); if (seen.Contains(current)) continue; seen.Add(current); if (IsMaildirRoot(current)) { yield return current; } string[] dirs = new string[0]; try { dirs = Directory.GetDirectories(current); } catch {} for (int i = 0; i < dirs.Length; i++) { string leaf = Path.GetFileName(dirs[i]) ?? string.Empty; if (string.Equals(leaf, "tmp", StringComparison.OrdinalIgnoreCase)) continue; queue.Enqueue(dirs[i]); } } }
    }
}

/*
 * Writes the application's log as numbered part files per session in a Logs folder under the
 * startup folder, with the base directory or temp folder as fallbacks, and reads recent sessions
 * back for display. The first log call, or StartNewLog, opens a session: a millisecond timestamp
 * token names its files, all sessions older than the newest one on disk are deleted, and part 001
 * is created. The level methods all pass through Write, which keeps only ERROR and FATAL lines.
 * Write appends under a shared lock and moves to the next part once a file would pass 10 MiB. The
 * read methods group files by token and return from the newest two sessions.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MBoxToPstConverter
{
    public static class AppLogger
    {
        /// <summary>
        /// Rotation limit: 10 * 1024 * 1024 = 10,485,760 bytes per part file, compared against the
        /// file's size on disk plus the estimated size of the next line.
        /// </summary>
        private const long MaxLogFileBytes = 10L * 1024L * 1024L;

        /// <summary>
        /// Part number within the current session; reset to 1 for each new session and raised only
        /// by RotateIfNeeded.
        /// </summary>
        private static int _partNumber = 1;

        /// <summary>
        /// Guards session creation in StartNewLog and ClearAllLogs and each append in Write, so
        /// rotation and appending happen as one step.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Path of the part file being appended to; while it is empty, EnsureSessionInitialized
        /// treats the session as not yet created.
        /// </summary>
        private static string _logPath;
        /// <summary>
        /// Set once a session file exists; while false each log call retries StartNewLog, so a
        /// failed start is tried again on the next call.
        /// </summary>
        private static bool _started;
        private static string _logsDirectory;
        /// <summary>
        /// Millisecond timestamp of 17 fixed-width digits used in file names; the fixed width makes
        /// ordinal string order match creation order, which cleanup and the read methods rely on.
        /// </summary>
        private static string _sessionToken;
        /// <summary>
        /// Second-resolution id written into every line; two sessions started within one second
        /// share it even though their tokens differ.
        /// </summary>
        private static string _sessionId;

        /// <summary>
        /// First access sets up a session without creating its file, so the returned path may not
        /// exist yet.
        /// </summary>
        public static string LogPath
        {
            get
            {
                EnsureSessionInitialized(false);
                return _logPath;
            }
        }

        /// <summary>
        /// Returns the cached folder once set; otherwise sets up a session, which computes and
        /// creates the folder.
        /// </summary>
        public static string LogsDirectory
        {
            get
            {
                if (!string.IsNullOrEmpty(_logsDirectory))
                    return _logsDirectory;

                EnsureSessionInitialized(false);
                return _logsDirectory;
            }
        }

        /// <summary>
        /// Each level method makes sure a session exists, then passes level and module to Write;
        /// since Write keeps only ERROR and FATAL, INFO, WARNING and DEBUG calls start a session
        /// but add nothing to the file.
        /// </summary>
        public static void Info(string message)
        {
            EnsureStarted();
            Write("INFO", "General", message, null);
        }

        public static void Warn(string message)
        {
            EnsureStarted();
            Write("WARNING", "General", message, null);
        }

        public static void Error(string message, Exception ex)
        {
            EnsureStarted();
            Write("ERROR", "General", message, ex);
        }

        public static void Debug(string module, string message)
        {
            EnsureStarted();
            Write("DEBUG", module, message, null);
        }

        /// <summary>
        /// LogModule overloads pass the enum member's name as the module text and otherwise behave
        /// like their string counterparts.
        /// </summary>
        public static void Debug(LogModule module, string message)
        {
            Debug(module.ToString(), message);
        }

        public static void Info(string module, string message)
        {
            EnsureStarted();
            Write("INFO", module, message, null);
        }

        public static void Info(LogModule module, string message)
        {
            Info(module.ToString(), message);
        }

        public static void Warning(string module, string message)
        {
            EnsureStarted();
            Write("WARNING", module, message, null);
        }

        public static void Warning(LogModule module, string message)
        {
            Warning(module.ToString(), message);
        }

        public static void Warning(string module, string message, Exception ex)
        {
            EnsureStarted();
            Write("WARNING", module, message, ex);
        }

        public static void Warning(LogModule module, string message, Exception ex)
        {
            Warning(module.ToString(), message, ex);
        }

        public static void Error(string module, string message, Exception ex)
        {
            EnsureStarted();
            Write("ERROR", module, message, ex);
        }

        public static void Error(LogModule module, string message, Exception ex)
        {
            Error(module.ToString(), message, ex);
        }

        public static void Fatal(string module, string message, Exception ex)
        {
            EnsureStarted();
            Write("FATAL", module, message, ex);
        }

        public static void Fatal(LogModule module, string message, Exception ex)
        {
            Fatal(module.ToString(), message, ex);
        }

        public static void Phase(string phaseName)
        {
            // A null phase name logs as "Phase=" with nothing after it.
            Info(LogModule.Converter, "Phase=" + (phaseName ?? string.Empty));
        }

        /// <summary>
        /// Builds one key=value line for a processed message, dropping blank fields. Example: index
        /// 5, from "a", blank subject, 2 attachments, blank risk, output and result, time -1 and
        /// blank reason give Index=5 From="a" Att=2. It is logged at INFO, which Write does not
        /// persist.
        /// </summary>
        public static void EmailSummary(
            int index,
            string from,
            string subject,
            int attachments,
            string risk,
            string output,
            string result,
            long timeMs,
            string reason)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Index=").Append(index);

            if (!string.IsNullOrWhiteSpace(from))
                sb.Append(" From=\"").Append(from).Append("\"");

            if (!string.IsNullOrWhiteSpace(subject))
                sb.Append(" Sub=\"").Append(subject).Append("\"");

            sb.Append(" Att=").Append(attachments);

            if (!string.IsNullOrWhiteSpace(risk))
                sb.Append(" Risk=").Append(risk);

            if (!string.IsNullOrWhiteSpace(output))
                sb.Append(" Output=").Append(output);

            if (!string.IsNullOrWhiteSpace(result))
                sb.Append(" Result=").Append(result);

            // A negative time leaves the field out; zero is still written as Time=0ms.
            if (timeMs >= 0)
                sb.Append(" Time=").Append(timeMs).Append("ms");

            if (!string.IsNullOrWhiteSpace(reason))
                sb.Append(" Reason=").Append(reason);

            Info("EmailSummary", sb.ToString());
        }

        /// <summary>
        /// Starts a fresh session even when one is already running, then creates its empty first
        /// part file. Any failure is swallowed and leaves _started false.
        /// </summary>
        public static void StartNewLog()
        {
            try
            {
                lock (_sync)
                {
                    EnsureSessionInitialized(true);

                    if (!File.Exists(_logPath))
                        File.WriteAllText(_logPath, string.Empty, Encoding.UTF8);

                    _started = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a session only on the first call, or again after a failed start.
        /// </summary>
        private static void EnsureStarted()
        {
            if (_started)
                return;

            StartNewLog();
        }

        /// <summary>
        /// Without force, keeps the current session while both path and token are set. Otherwise it
        /// takes the startup folder, falling back to the base directory and then the temp folder
        /// when a source is blank or throws. It creates Logs there and builds a new token, id and
        /// part-001 path. The folder is created outside the try, so its exception reaches the
        /// caller.
        /// </summary>
        private static void EnsureSessionInitialized(bool forceNewSession)
        {
            if (!forceNewSession &&
                !string.IsNullOrEmpty(_logPath) &&
                !string.IsNullOrEmpty(_sessionToken))
                return;

            string startupPath = string.Empty;

            try
            {
                startupPath = Application.StartupPath;
                if (string.IsNullOrWhiteSpace(startupPath))
                    startupPath = AppDomain.CurrentDomain.BaseDirectory;
                if (string.IsNullOrWhiteSpace(startupPath))
                    startupPath = Path.GetTempPath();
            }
            catch
            {
                startupPath = Path.GetTempPath();
            }

            // _logsDirectory must be set before BuildPartPath runs: that method reads
            // LogsDirectory, whose getter would otherwise call back into this method while
            // _logPath is still empty and recurse.
            _logsDirectory = Path.Combine(startupPath, "Logs");
            Directory.CreateDirectory(_logsDirectory);

            _sessionToken = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            _sessionId = "S" + DateTime.Now.ToString("yyyyMMddHHmmss");
            _partNumber = 1;
            _logPath = BuildPartPath(_partNumber);

            // The new session's part file does not exist yet at this point. Cleanup therefore
            // keeps the newest session already on disk, normally the previous run, and deletes all
            // older ones. The read methods then see current plus previous.
            CleanupOldSessions();
        }

        /// <summary>
        /// Gives session_&lt;token&gt;_part_001.log for part 1; the three-digit padding keeps
        /// ordinal file-name order equal to part order up to part 999.
        /// </summary>
        private static string BuildPartPath(int part)
        {
            return Path.Combine(
                LogsDirectory,
                "session_" + _sessionToken + "_part_" + part.ToString("000") + ".log");
        }

        /// <summary>
        /// Runs inside the _sync lock from Write. It estimates the next line at two bytes per
        /// character plus four. If the file plus that estimate would pass the limit, it moves to
        /// the next part and creates that file empty. Example: a 10,485,500-byte file and a
        /// 300-character line give 604 bytes and a total of 10,486,104 &gt; 10,485,760, so part 002
        /// begins. A line over the limit is still written whole into the new part.
        /// </summary>
        private static void RotateIfNeeded(int incomingChars)
        {
            try
            {
                string path = LogPath;
                long current = 0;

                if (File.Exists(path))
                    current = new FileInfo(path).Length;

                long incomingBytes = incomingChars * 2L + 4L;
                if (current + incomingBytes <= MaxLogFileBytes)
                    return;

                _partNumber++;
                _logPath = BuildPartPath(_partNumber);

                if (!File.Exists(_logPath))
                    File.WriteAllText(_logPath, string.Empty, Encoding.UTF8);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Groups part files by token and sorts the tokens descending, so the newest comes first.
        /// It then deletes every file of every other token; undeletable files are skipped and all
        /// errors are ignored.
        /// </summary>
        private static void CleanupOldSessions()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(LogsDirectory) || !Directory.Exists(LogsDirectory))
                    return;

                string[] all = Directory.GetFiles(LogsDirectory, "session_*_part_*.log", SearchOption.TopDirectoryOnly);
                var map = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>(StringComparer.OrdinalIgnoreCase);
                int i;

                for (i = 0; i < all.Length; i++)
                {
                    string fullPath = all[i];
                    string fileName = Path.GetFileName(fullPath);

                    string sessionToken = ExtractSessionToken(fileName);
                    // File names that yield no token are left alone.
                    if (string.IsNullOrWhiteSpace(sessionToken))
                        continue;

                    if (!map.ContainsKey(sessionToken))
                        map[sessionToken] = new System.Collections.Generic.List<string>();

                    map[sessionToken].Add(fullPath);
                }

                System.Collections.Generic.List<string> tokens = new System.Collections.Generic.List<string>(map.Keys);
                tokens.Sort(StringComparer.OrdinalIgnoreCase);
                tokens.Reverse();

                // Starting at index 1 keeps tokens[0], the newest session.
                for (i = 1; i < tokens.Count; i++)
                {
                    System.Collections.Generic.List<string> files = map[tokens[i]];
                    int j;

                    for (j = 0; j < files.Count; j++)
                    {
                        try
                        {
                            File.Delete(files[j]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the piece between the first and second underscore:
        /// session_&lt;token&gt;_part_001.log splits into four pieces with the token second. Fewer
        /// than four pieces, or a first piece other than session, gives an empty string.
        /// </summary>
        private static string ExtractSessionToken(string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName))
                    return string.Empty;

                string[] parts = fileName.Split('_');
                if (parts.Length < 4)
                    return string.Empty;
                if (!parts[0].Equals("session", StringComparison.OrdinalIgnoreCase))
                    return string.Empty;

                return parts[1];
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only ERROR and FATAL reach the file; every other level returns here. A line holds the
        /// timestamp, [level], [module], [session id] and the message. When an exception is given,
        /// its type, message and stack trace follow on new lines. Nothing thrown here reaches the
        /// caller.
        /// </summary>
        private static void Write(string level, string module, string message, Exception ex)
        {
            bool shouldPersist =
                string.Equals(level, "ERROR", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(level, "FATAL", StringComparison.OrdinalIgnoreCase);

            if (!shouldPersist)
                return;

            try
            {
                string line = string.Empty;
                try
                {
                    if (message == null) message = string.Empty;
                    if (module == null) module = "General";

                    StringBuilder sb = new StringBuilder();
                    sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    sb.Append(" [").Append(level).Append("] ");
                    sb.Append("[").Append(module).Append("] ");
                    // S0 is written when no session id exists yet, as after a failed start.
                    sb.Append("[").Append(_sessionId ?? "S0").Append("] ");
                    sb.Append(message);

                    if (ex != null)
                    {
                        sb.AppendLine();
                        sb.Append(ex.GetType().FullName);
                        sb.Append(": ");
                        sb.Append(ex.Message);
                        sb.AppendLine();
                        sb.Append(ex.StackTrace);
                    }

                    line = sb.ToString();
                }
                catch
                {
                    // If formatting fails, a short line with level and module is still written.
                    line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] [" + module + "] logger failed";
                }

                // Recreates the folder if it was removed, and runs rotation and the append under
                // one lock, so another thread's size check and write cannot come between them; the
                // rotation estimate includes the newline.
                lock (_sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                    RotateIfNeeded(line.Length + Environment.NewLine.Length);
                    File.AppendAllText(LogPath, line + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Concatenates every part file of the newest two sessions, newest session first and parts
        /// in name order. Each file is headed by "# file name" and separated from the previous one
        /// by a dashed rule. Returns empty when there are no files or on any error.
        /// </summary>
        public static string GetAllText()
        {
            try
            {
                string[] files = GetLatestTwoSessionFiles();
                if (files.Length == 0)
                    return string.Empty;

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < files.Length; i++)
                {
                    string f = files[i];
                    if (!File.Exists(f))
                        continue;

                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine("------------------------------------------------------------");
                        sb.AppendLine();
                    }

                    sb.AppendLine("# " + Path.GetFileName(f));
                    sb.AppendLine(File.ReadAllText(f, Encoding.UTF8));
                }

                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The newest token on disk counts as the current session; only its files are returned,
        /// each headed by its name.
        /// </summary>
        public static string GetCurrentSessionText()
        {
            try
            {
                string[] files = GetLatestTwoSessionFiles();
                if (files.Length == 0)
                    return string.Empty;

                string currentToken = ExtractSessionToken(Path.GetFileName(files[0]));
                if (string.IsNullOrWhiteSpace(currentToken))
                    return string.Empty;

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < files.Length; i++)
                {
                    string f = files[i];
                    string token = ExtractSessionToken(Path.GetFileName(f));

                    if (!string.Equals(token, currentToken, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!File.Exists(f))
                        continue;

                    sb.AppendLine("# " + Path.GetFileName(f));
                    sb.AppendLine(File.ReadAllText(f, Encoding.UTF8));
                }

                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The first token in the two-session list that differs from the newest one is the previous
        /// session; the result is empty when only one session exists.
        /// </summary>
        public static string GetPreviousSessionText()
        {
            try
            {
                string[] files = GetLatestTwoSessionFiles();
                if (files.Length == 0)
                    return string.Empty;

                string currentToken = ExtractSessionToken(Path.GetFileName(files[0]));
                string previousToken = string.Empty;

                for (int i = 0; i < files.Length; i++)
                {
                    string token = ExtractSessionToken(Path.GetFileName(files[i]));
                    if (string.IsNullOrWhiteSpace(token))
                        continue;

                    if (!string.Equals(token, currentToken, StringComparison.OrdinalIgnoreCase))
                    {
                        previousToken = token;
                        break;
                    }
                }

                if (string.IsNullOrWhiteSpace(previousToken))
                    return string.Empty;

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < files.Length; i++)
                {
                    string f = files[i];
                    string token = ExtractSessionToken(Path.GetFileName(f));

                    if (!string.Equals(token, previousToken, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!File.Exists(f))
                        continue;

                    sb.AppendLine("# " + Path.GetFileName(f));
                    sb.AppendLine(File.ReadAllText(f, Encoding.UTF8));
                }

                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads only the part file being written, not earlier parts, and returns its last maxChars
        /// characters. Zero yields an empty string; a negative value makes Substring throw, which
        /// also yields empty.
        /// </summary>
        public static string GetLastText(int maxChars)
        {
            try
            {
                if (!File.Exists(LogPath))
                    return string.Empty;

                string all = File.ReadAllText(LogPath, Encoding.UTF8);
                if (all.Length <= maxChars)
                    return all;

                return all.Substring(all.Length - maxChars);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the folder if needed, then passes its path to Process.Start; failures are
        /// ignored.
        /// </summary>
        public static void OpenLogFolder()
        {
            try
            {
                string folder = LogsDirectory;
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                System.Diagnostics.Process.Start(folder);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Under the lock, deletes every session part file, including the current session's. It
        /// then forces a new session and creates its first file, so logging continues in a fresh
        /// part 001.
        /// </summary>
        public static void ClearAllLogs()
        {
            try
            {
                lock (_sync)
                {
                    string dir = LogsDirectory;

                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    string[] files = Directory.GetFiles(dir, "session_*_part_*.log", SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < files.Length; i++)
                    {
                        try
                        {
                            File.Delete(files[i]);
                        }
                        catch
                        {
                        }
                    }

                    EnsureSessionInitialized(true);
                    if (!File.Exists(_logPath))
                        File.WriteAllText(_logPath, string.Empty, Encoding.UTF8);

                    _started = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Groups part files by token and takes the two highest tokens, newest first. Each
        /// session's files are sorted by name so its parts come in order. A missing folder, no
        /// matching files or any error gives an empty array.
        /// </summary>
        private static string[] GetLatestTwoSessionFiles()
        {
            try
            {
                string folder = LogsDirectory;
                if (!Directory.Exists(folder))
                    return new string[0];

                string[] all = Directory.GetFiles(folder, "session_*_part_*.log", SearchOption.TopDirectoryOnly);
                var map = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>(StringComparer.OrdinalIgnoreCase);

                for (int i = 0; i < all.Length; i++)
                {
                    string path = all[i];
                    string file = Path.GetFileName(path);
                    string session = ExtractSessionToken(file);

                    if (string.IsNullOrWhiteSpace(session))
                        continue;

                    if (!map.ContainsKey(session))
                        map[session] = new System.Collections.Generic.List<string>();

                    map[session].Add(path);
                }

                System.Collections.Generic.List<string> tokens = new System.Collections.Generic.List<string>(map.Keys);
                tokens.Sort(StringComparer.OrdinalIgnoreCase);
                tokens.Reverse();

                System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
                int sessionCount = Math.Min(2, tokens.Count);

                for (int s = 0; s < sessionCount; s++)
                {
                    System.Collections.Generic.List<string> files = map[tokens[s]];
                    files.Sort(StringComparer.OrdinalIgnoreCase);
                    result.AddRange(files);
                }

                return result.ToArray();
            }
            catch
            {
                return new string[0];
            }
        }
    }
}

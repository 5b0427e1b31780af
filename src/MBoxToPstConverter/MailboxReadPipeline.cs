/*
 * Sends a directory recognised as a Maildir root to MaildirMailboxReader, classifies an existing
 * file with MailboxDetector, and ignores any other path without logging. A ProprietaryMbx file
 * first tries MbxAsposeSequentialReader and moves on to the binary mbox reader when that returns
 * false. Every other kind, Unknown included, goes straight to MboxBinaryReader. The same onBlock
 * callback is handed to whichever reader runs.
 */
namespace MBoxToPstConverter
{
    using System;
    using System.IO;

    /// <summary>
    /// The project's one read path: a single file (by the mailbox type detected) or a Maildir root.
    /// </summary>
    internal static class MailboxReadPipeline
    {
        public static void ReadEmailBlocks(string path, Func<MboxEmailBlock, bool> onBlock)
        {
            // A null callback or a blank path returns before any detection or logging.
            if (onBlock == null || string.IsNullOrWhiteSpace(path)) return;

            if (Directory.Exists(path) && MaildirMailboxReader.IsMaildirRoot(path))
            {
                // Logging is wrapped on its own, so a logging failure cannot stop the read.
                try { AppLogger.Info(LogModule.Reader, $"MailboxType=Maildir Reader=MaildirMailboxReader Path=\"{path}\""); } catch { }
                MaildirMailboxReader.ReadEmailBlocks(path, onBlock);
                return;
            }

            if (!File.Exists(path)) return;

            MailboxKind kind = MailboxDetector.Detect(path);
            try { AppLogger.Info(LogModule.Reader, $"MailboxType={kind} Reader=Dispatch Path=\"{path}\""); } catch { }

            if (kind == MailboxKind.ProprietaryMbx)
            {
                if (MbxAsposeSequentialReader.TryReadAll(path, onBlock))
                {
                    try { AppLogger.Info(LogModule.Reader, $"MailboxType=ProprietaryMbx Reader=MbxAsposeSequentialReader Path=\"{path}\""); } catch { }
                    return;
                }
            }

            try { AppLogger.Info(LogModule.Reader, $"MailboxType={kind} Reader=MboxBinaryReader Path=\"{path}\""); } catch { }
            // Reached for every kind except a ProprietaryMbx file that the sequential reader read
            // successfully.
            MboxBinaryReader.ReadMboxEmailBlocksBinarySafe(path, onBlock);
        }
    }
}

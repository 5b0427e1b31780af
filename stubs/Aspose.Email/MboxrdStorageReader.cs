// Stand-in for Aspose.Email's mboxrd reader (the paid library is not served here): splits an
// mboxrd stream at its "From " lines and parses each message with MimeKit.
using System;
using System.IO;

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageReader : IDisposable
    {
        private readonly Stream _stream;
        private readonly bool _leaveOpen;
        private byte[] _pendingSeparator;

        public MboxrdStorageReader(Stream stream, bool leaveOpen)
        {
            _stream = stream;
            _leaveOpen = leaveOpen;
        }

        /// <summary>
        /// Gives the next message, or null at the end of the stream. Bytes before the first
        /// separator are skipped, and each ">From " line, however many '>' it has, loses one.
        /// </summary>
        public MailMessage ReadNextMessage()
        {
            while (_pendingSeparator == null)
            {
                byte[] skipped = ReadLine();
                if (skipped == null) return null;
                if (StartsWithFrom(skipped, 0)) _pendingSeparator = skipped;
            }

            MemoryStream message = new MemoryStream();
            byte[] line;
            while ((line = ReadLine()) != null && !StartsWithFrom(line, 0))
            {
                int quotes = 0;
                while (quotes < line.Length && line[quotes] == '>') quotes++;
                int skip = quotes > 0 && StartsWithFrom(line, quotes) ? 1 : 0;
                message.Write(line, skip, line.Length - skip);
            }
            _pendingSeparator = line;
            message.Position = 0;
            return MailMessage.Load(message, new EmlLoadOptions());
        }

        public void Dispose()
        {
            if (!_leaveOpen) _stream.Dispose();
        }

        /// <summary>One line with its LF, or null at the end of the stream.</summary>
        private byte[] ReadLine()
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = _stream.ReadByte()) >= 0)
            {
                line.WriteByte((byte)b);
                if (b == '\n') break;
            }
            return line.Length == 0 ? null : line.ToArray();
        }

        private static bool StartsWithFrom(byte[] line, int start)
        {
            const string from = "From ";
            if (line.Length - start < from.Length) return false;
            for (int i = 0; i < from.Length; i++)
            {
                if (line[start + i] != from[i]) return false;
            }
            return true;
        }
    }
}

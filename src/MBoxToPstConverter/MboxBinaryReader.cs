/*
 * Splits an MBOX file into separate messages and passes them one at a time to a callback, working
 * on raw bytes so each message keeps its original character encoding. The main reader scans for
 * "From " lines at line starts and treats the bytes after each separator line, up to the next
 * separator, as one message. When the headers carry a usable Content-Length, the slice is trimmed
 * to it. ">From " escaping is undone either in memory or, for slices above 48 MiB, while streaming
 * into a temporary .eml file whose path the block carries. A simpler text-line reader is the
 * fallback when no separator is found, nothing was delivered, or an unexpected error occurs before
 * any delivery.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MBoxToPstConverter
{
    /// <summary>
    /// One logical email slice: either materialized bytes (typical) or a temp .eml path for large bodies.
    /// </summary>
    public sealed class MboxEmailBlock
    {
        /// <summary>
        /// Byte position in the MBOX file where this message's slice starts. In the main reader,
        /// this is the first byte after the separator line.
        /// </summary>
        public long Offset;
        /// <summary>
        /// Unescaped message bytes. This is null when the message was spilled to PreparedEmlPath.
        /// Blocks from the line fallback also include their "From " line.
        /// </summary>
        public byte[] RawBytes;

        /// <summary>Unescaped RFC822 message on disk; set when the message exceeds the in-memory size limit.</summary>
        public string PreparedEmlPath;
    }

    /// <summary>
    /// Byte-safe MBOX reader: keeps original headers/body bytes for codepage-correct decoding (Windows-1252, etc.).
    /// </summary>
    internal static class MboxBinaryReader
    {
        /// <summary>
        /// Maximum number of bytes searched for the blank line that ends the headers (2 MiB). A
        /// message whose header block is longer than this gets no Content-Length trimming.
        /// </summary>
        const int MboxMaxHeaderScanBytes = 2097152;
        /// <summary>
        /// Slices larger than this are spilled to a temporary file instead of being read into an
        /// array.
        /// </summary>
        const int MboxMaxInMemoryMessageBytes = 48 * 1024 * 1024;
        /// <summary>
        /// During spilling, a single line that grows past this size is copied through verbatim
        /// without "&gt;From " unescaping, which caps the size of the line buffer.
        /// </summary>
        const int MboxLongLineFlushBytes = 24 * 1024 * 1024;

        /// <summary>
        /// Reads MBOX slices one message at a time from disk.
        /// Stops when <paramref name="onBlock"/> returns false or an I/O error occurs.
        /// </summary>
        public static void ReadMboxEmailBlocksBinarySafe(string mboxPath, Func<MboxEmailBlock, bool> onBlock)
        {
            // Counts blocks handed to the callback. The count decides whether the line fallback
            // may still run.
            int blocksEmitted = 0;
            try
            {
                // A null callback, a missing path or an empty file makes the method return without
                // logging.
                if (onBlock == null) return;
                if (string.IsNullOrWhiteSpace(mboxPath) || !File.Exists(mboxPath)) return;

                // ReadWrite and Delete sharing let other handles keep the file open during the
                // read. SequentialScan and the 64 KiB buffer suit the many single-byte reads in
                // the helpers below.
                using (var fs = new FileStream(
                    mboxPath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete,
                    65536,
                    FileOptions.SequentialScan))
                {
                    long len = fs.Length;
                    if (len <= 0) return;

                    // Offset of the first separator line, or -1 when no line starts with "From "
                    // or the scan failed.
                    long sep = FindNextSeparatorInStream(fs, len, 0);
                    if (sep < 0)
                    {
                        // No separator found: fall back to the line reader.
                        bool usedLine = false;
                        try
                        {
                            usedLine = ReadMboxEmailBlocksLineFallback(mboxPath, onBlock);
                        }
                        catch
                        {
                            usedLine = false;
                        }

                        if (!usedLine)
                        {
                            try { AppLogger.Error(LogModule.Reader, "MBOX read produced 0 separators; fallback also failed: " + mboxPath, null); }
                            catch { }
                        }
                        return;
                    }

                    // Each pass handles the message after separator sep and then moves on to
                    // nextSep. The loop ends when no separator remains.
                    while (sep >= 0 && sep < len)
                    {
                        long endOfSepLine = FindLineEndExclusiveInStream(fs, sep, len);
                        // The separator line itself is left out of the slice. A separator on the
                        // file's last line has no body, so the loop ends there.
                        long bodyStart = endOfSepLine;
                        if (bodyStart >= len)
                            break;

                        long nextSep = FindNextSeparatorInStream(fs, len, bodyStart);
                        long bodyEnd = nextSep >= 0 ? nextSep : len;

                        // headerEnd is the offset just past the blank line that ends the headers,
                        // or -1 if none is found within the scan limit.
                        long headerEnd = FindHeaderEndInStream(fs, bodyStart, bodyEnd);
                        long exclusiveEnd = bodyEnd;
                        if (headerEnd > bodyStart)
                        {
                            // Content-Length can only shorten the slice. It is used when it is
                            // positive and headerEnd plus its value stays within the next
                            // separator. Example: headers ending at 1000, Content-Length 500 and
                            // the next separator at 1600 give an end of 1500. A declared 700 would
                            // run past 1600, so it is ignored and the end stays at 1600.
                            int declaredLen = ParseContentLengthInStream(fs, bodyStart, headerEnd);
                            if (declaredLen > 0)
                            {
                                long candidateEnd = headerEnd + declaredLen;
                                if (candidateEnd > headerEnd && candidateEnd <= bodyEnd)
                                    exclusiveEnd = candidateEnd;
                            }
                        }

                        // An empty slice, where a separator is directly followed by another, is
                        // skipped without a callback.
                        if (exclusiveEnd > bodyStart)
                        {
                            long rawSpan = exclusiveEnd - bodyStart;
                            // A slice longer than int.MaxValue cannot be indexed with an int, so
                            // it is logged and skipped.
                            if (rawSpan > int.MaxValue)
                            {
                                try { AppLogger.Warning(LogModule.Reader, "Skipping MBOX message (>2GB slice) at offset " + bodyStart); }
                                catch { }
                            }
                            else
                            {
                                if (rawSpan > MboxMaxInMemoryMessageBytes)
                                {
                                    // The GUID-based file name keeps each spilled slice distinct
                                    // in the shared temp folder.
                                    string tmpSlice = Path.Combine(Path.GetTempPath(), "mboxslice_" + Guid.NewGuid().ToString("N") + ".eml");
                                    try
                                    {
                                        CopyAndUnescapeMboxRdRangeToFile(fs, bodyStart, rawSpan, tmpSlice);
                                        // Whatever consumes the block must delete the temp file;
                                        // this method deletes it only when the copy throws.
                                        // Counted before the call, so a stop or a throw in it is
                                        // never followed by the line fallback.
                                        blocksEmitted++;
                                        if (!onBlock(new MboxEmailBlock { Offset = bodyStart, RawBytes = null, PreparedEmlPath = tmpSlice }))
                                            break;
                                    }
                                    catch (Exception ex)
                                    {
                                        // This catch runs when either the copy or the callback
                                        // throws. The temp file is removed, a warning is logged
                                        // and reading continues with the next message.
                                        try { if (File.Exists(tmpSlice)) File.Delete(tmpSlice); } catch { }
                                        try { AppLogger.Warning(LogModule.Reader, "Large MBOX slice spill failed offset=" + bodyStart + " len=" + rawSpan + " " + ex.Message); }
                                        catch { }
                                    }
                                }
                                else
                                {
                                    // In-memory path. The cast to int is safe because the slice is
                                    // at most 48 MiB here.
                                    int rawCount = (int)rawSpan;
                                    var raw = new byte[rawCount];
                                    fs.Seek(bodyStart, SeekOrigin.Begin);
                                    int offInRaw = 0;
                                    // Reading repeats until the slice is filled because
                                    // FileStream.Read may return fewer bytes than requested.
                                    while (offInRaw < rawCount)
                                    {
                                        int rr = fs.Read(raw, offInRaw, rawCount - offInRaw);
                                        if (rr <= 0)
                                            break;
                                        offInRaw += rr;
                                    }

                                    // After a short read, the bytes that did arrive are kept. A
                                    // slice that yielded no bytes at all is skipped, and the loop
                                    // moves to the next separator.
                                    if (offInRaw < rawCount)
                                    {
                                        try { AppLogger.Warning(LogModule.Reader, "MBOX message short read at offset " + bodyStart + " expected=" + rawCount + " got=" + offInRaw); }
                                        catch { }
                                        if (offInRaw <= 0)
                                        {
                                            sep = nextSep;
                                            continue;
                                        }
                                        Array.Resize(ref raw, offInRaw);
                                    }

                                    // Strips one '>' from each line starting with ">From " before
                                    // delivery.
                                    raw = UnescapeMboxRdBody(raw);

                                    blocksEmitted++;
                                    // Unlike the spill path, an exception from the callback here
                                    // leaves the loop and reaches the outer catch. That catch logs
                                    // it without falling back, because a block was already
                                    // counted.
                                    if (!onBlock(new MboxEmailBlock { Offset = bodyStart, RawBytes = raw }))
                                        break;
                                }
                            }
                        }

                        // Even when Content-Length trimmed the slice, the next message starts at
                        // the next separator, so any bytes between the declared end and nextSep
                        // are dropped.
                        sep = nextSep;
                    }

                    // If separators were found but nothing was emitted, the whole file is read
                    // again with the line reader.
                    if (blocksEmitted == 0)
                    {
                        bool usedLine = false;
                        try
                        {
                            usedLine = ReadMboxEmailBlocksLineFallback(mboxPath, onBlock);
                        }
                        catch
                        {
                            usedLine = false;
                        }

                        if (!usedLine)
                        {
                            try { AppLogger.Error(LogModule.Reader, "MBOX read delivered 0 messages; fallback also failed: " + mboxPath, null); }
                            catch { }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is rethrown so it does not trigger the fallback read.
                throw;
            }
            catch (Exception ex)
            {
                // After an unexpected error the line reader restarts from the beginning, but only
                // when no message was delivered yet, so none is delivered twice.
                bool usedLine = false;
                try
                {
                    // The && operator ensures the fallback is not even started once a block has
                    // been counted.
                    usedLine = blocksEmitted == 0 && ReadMboxEmailBlocksLineFallback(mboxPath, onBlock);
                }
                catch
                {
                    usedLine = false;
                }

                if (!usedLine)
                {
                    try { AppLogger.Error(LogModule.Reader, "Binary-safe MBOX read failed: " + mboxPath, ex); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Text-based fallback. Each line starting with "From " begins a new block, and the lines
        /// up to the next such line, separator included, become its bytes. Lines before the first
        /// separator are dropped, line endings become Environment.NewLine, and no "&gt;From "
        /// unescaping is done. The method returns true only when at least one block was delivered.
        /// </summary>
        static bool ReadMboxEmailBlocksLineFallback(string mboxPath, Func<MboxEmailBlock, bool> onBlock)
        {
            if (onBlock == null) return false;
            if (string.IsNullOrWhiteSpace(mboxPath) || !File.Exists(mboxPath)) return false;

            int emitted = 0;
            bool haveCurrent = false;
            long offset = 0;
            long currentStart = 0;
            var buf = new StringBuilder(64 * 1024);

            using (var fs = new FileStream(mboxPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(fs, MimeEncoding.BytePreserving, false))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Unlike the byte scanner, this check has no line-length limit.
                    bool isSep = line.StartsWith("From ", StringComparison.Ordinal);
                    if (isSep)
                    {
                        // A block is delivered when the next separator arrives. The last block is
                        // delivered after the loop.
                        if (haveCurrent && buf.Length > 0)
                        {
                            byte[] rawSlice = MimeEncoding.PreservingStringToBytes(buf.ToString());
                            if (!onBlock(new MboxEmailBlock { Offset = currentStart, RawBytes = rawSlice }))
                                return emitted > 0;
                            emitted++;
                            buf.Clear();
                        }
                        haveCurrent = true;
                        currentStart = offset;
                    }

                    if (haveCurrent)
                        buf.AppendLine(line);

                    offset = fs.Position;
                }

                if (haveCurrent && buf.Length > 0)
                {
                    byte[] rawSlice = MimeEncoding.PreservingStringToBytes(buf.ToString());
                    if (!onBlock(new MboxEmailBlock { Offset = currentStart, RawBytes = rawSlice }))
                        return emitted > 0;
                    emitted++;
                }
            }

            return emitted > 0;
        }

        /// <summary>
        /// Scans byte by byte from startIndex for the next line that begins with a separator and
        /// returns that line's start offset. It returns -1 when there is none or an I/O error
        /// occurs. CR, LF and CRLF all end a line. When startIndex is in the middle of a line, the
        /// byte before it decides whether scanning begins at a line start or first skips to the
        /// next line.
        /// </summary>
        static long FindNextSeparatorInStream(FileStream fs, long len, long startIndex)
        {
            try
            {
                if (len <= 0 || fs == null) return -1;
                long j = Math.Max(0, startIndex);

                bool atLineStart = j == 0;
                if (!atLineStart)
                {
                    fs.Seek(j - 1, SeekOrigin.Begin);
                    int prevByte = fs.ReadByte();
                    atLineStart = prevByte == 10 || prevByte == 13;
                }

                fs.Seek(j, SeekOrigin.Begin);
                while (fs.Position < len)
                {
                    // Not at a line start: bytes are discarded through the next line terminator,
                    // and then the following line is tested.
                    if (!atLineStart)
                    {
                        while (fs.Position < len)
                        {
                            int bc0 = fs.ReadByte();
                            if (bc0 < 0) return -1;
                            if (bc0 == 10 || bc0 == 13)
                            {
                                // A CR followed by LF is consumed as one terminator. After a lone
                                // CR, the stream seeks back so the next byte is left unread.
                                if (bc0 == 13 && fs.Position < len)
                                {
                                    long p = fs.Position;
                                    int n = fs.ReadByte();
                                    if (n != 10) fs.Seek(p, SeekOrigin.Begin);
                                }
                                break;
                            }
                        }
                        atLineStart = true;
                        continue;
                    }

                    long start = fs.Position;
                    // Only the first 8192 bytes of a line are buffered, which is enough to
                    // recognize a separator.
                    var lineBuf = new MemoryStream(128);

                    while (fs.Position < len)
                    {
                        int bc = fs.ReadByte();
                        if (bc < 0) break;
                        if (bc == 10 || bc == 13)
                        {
                            if (bc == 13 && fs.Position < len)
                            {
                                long p = fs.Position;
                                int n = fs.ReadByte();
                                if (n != 10) fs.Seek(p, SeekOrigin.Begin);
                            }
                            break;
                        }

                        if (lineBuf.Length < 8192)
                        {
                            lineBuf.WriteByte((byte)bc);
                        }
                        else
                        {
                            // Line longer than the buffer: skip to the end of this physical line without
                            // buffering more; such a line is never treated as a separator.
                            while (fs.Position < len)
                            {
                                int bc2 = fs.ReadByte();
                                if (bc2 < 0) break;
                                if (bc2 == 10 || bc2 == 13)
                                {
                                    if (bc2 == 13 && fs.Position < len)
                                    {
                                        long p = fs.Position;
                                        int n = fs.ReadByte();
                                        if (n != 10) fs.Seek(p, SeekOrigin.Begin);
                                    }
                                    break;
                                }
                            }
                            lineBuf.SetLength(0);
                            break;
                        }
                    }

                    byte[] arr = lineBuf.ToArray();
                    int lineLength = arr.Length;
                    if (lineLength > 0 && arr[lineLength - 1] == 13) lineLength--;

                    // A line is a separator only if it starts with "From ". An empty buffer, which
                    // is what an overlong line leaves, never matches.
                    if (IsMboxSeparatorLine(arr, 0, lineLength))
                        return start;

                    atLineStart = true;
                }
            }
            catch { }
            return -1;
        }

        /// <summary>Returns stream position just after the line terminator (LF or CRLF), or len at EOF.</summary>
        static long FindLineEndExclusiveInStream(FileStream fs, long lineStart, long len)
        {
            try
            {
                // A negative start returns 0, and a start at or past len returns len. A CR not
                // followed by LF counts as a complete terminator.
                if (lineStart < 0) return 0;
                if (lineStart >= len) return len;

                fs.Seek(lineStart, SeekOrigin.Begin);
                while (fs.Position < len)
                {
                    int bc = fs.ReadByte();
                    if (bc < 0) return fs.Position;
                    if (bc == 10) return fs.Position;
                    if (bc == 13)
                    {
                        long p = fs.Position;
                        if (p < len)
                        {
                            int n = fs.ReadByte();
                            if (n != 10) fs.Seek(p, SeekOrigin.Begin);
                        }
                        return fs.Position;
                    }
                }

                return fs.Position;
            }
            catch
            {
                return len;
            }
        }

        /// <summary>
        /// Returns the absolute offset just past the blank line that ends the headers, or -1. Only
        /// the first MboxMaxHeaderScanBytes of the slice are read into a per-message buffer and
        /// searched.
        /// </summary>
        static long FindHeaderEndInStream(FileStream fs, long start, long maxExclusive)
        {
            try
            {
                if (maxExclusive <= start || fs == null) return -1;
                long scanMax = maxExclusive;
                if (scanMax - start > MboxMaxHeaderScanBytes)
                    scanMax = start + MboxMaxHeaderScanBytes;
                int scanLen = (int)(scanMax - start);
                if (scanLen <= 0) return -1;

                var scan = new byte[scanLen];
                fs.Seek(start, SeekOrigin.Begin);
                int o = 0;
                while (o < scanLen)
                {
                    int rr = fs.Read(scan, o, scanLen - o);
                    if (rr <= 0)
                        break;
                    o += rr;
                }
                // Fewer than two bytes cannot contain a blank line.
                if (o < 2) return -1;

                int relative = FindHeaderEnd(scan, 0, o);
                if (relative > 0)
                    return start + relative;
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Writes one buffered line of a spilled slice, without its leading '&gt;' if the line
        /// begins with "&gt;From ", and ends it with LF. The line buffer never holds the LF itself.
        /// A CR kept before it is written back, so CRLF lines stay CRLF.
        /// </summary>
        static void FlushMboxRdLineToStream(FileStream outFs, MemoryStream line)
        {
            if (outFs == null || line == null) return;
            // GetBuffer avoids a copy, but only the first line.Length bytes are valid.
            byte[] b = line.GetBuffer();
            int n = (int)line.Length;
            int idx = n;
            if (idx > 0 && b[idx - 1] == 13) idx--;
            // skip is 1 when the line begins with ">From ", which drops only that leading '>'.
            int skip = idx >= 6 && b[0] == 62 && b[1] == 70 && b[2] == 114 && b[3] == 111 && b[4] == 109 && b[5] == 32 ? 1 : 0;
            if (n > skip)
                outFs.Write(b, skip, n - skip);
            outFs.WriteByte(10);
        }

        /// <summary>
        /// Same output as <see cref="UnescapeMboxRdBody"/> but writes directly to <paramref name="destPath"/> without building one huge <see cref="byte"/>[].
        /// </summary>
        static void CopyAndUnescapeMboxRdRangeToFile(FileStream fs, long start, long length, string destPath)
        {
            // A zero or negative length still produces an empty destination file.
            if (fs == null || string.IsNullOrEmpty(destPath)) return;
            if (length <= 0)
            {
                using (new FileStream(destPath, FileMode.Create, FileAccess.Write))
                {
                }

                return;
            }

            fs.Seek(start, SeekOrigin.Begin);
            long end = start + length;
            using (var outFs = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None, 65536))
            {
                var line = new MemoryStream(8192);
                // Bytes are collected per line until an LF arrives. Each complete line is then
                // written through FlushMboxRdLineToStream.
                while (fs.Position < end)
                {
                    int bc = fs.ReadByte();
                    if (bc < 0)
                        break;
                    if (bc != 10)
                    {
                        // Once a line reaches MboxLongLineFlushBytes, the buffered part and the
                        // rest of that line, up to and including its LF, are copied verbatim. Such
                        // a line is therefore never unescaped.
                        if (line.Length >= MboxLongLineFlushBytes)
                        {
                            line.Position = 0;
                            line.CopyTo(outFs);
                            line.SetLength(0);
                            outFs.WriteByte((byte)bc);
                            while (fs.Position < end)
                            {
                                int bc2 = fs.ReadByte();
                                if (bc2 < 0)
                                    break;
                                outFs.WriteByte((byte)bc2);
                                if (bc2 == 10)
                                    break;
                            }
                        }
                        else
                            line.WriteByte((byte)bc);

                        continue;
                    }

                    FlushMboxRdLineToStream(outFs, line);
                    line.SetLength(0);
                }

                // A final line without an LF is still flushed, and an LF is appended to it.
                if (line.Length > 0)
                    FlushMboxRdLineToStream(outFs, line);
            }
        }

        /// <summary>
        /// Looks for a header line of the form "Content-Length: 123" and returns its value. It
        /// returns -1 when the header is absent, is not a valid int, or the header bytes cannot be
        /// read in a single Read call. A value of 0 is returned as 0, which the caller ignores.
        /// </summary>
        static int ParseContentLengthInStream(FileStream fs, long headerStart, long headerEnd)
        {
            try
            {
                if (headerEnd <= headerStart || fs == null)
                    return -1;
                long rawLen = headerEnd - headerStart;
                if (rawLen > int.MaxValue)
                    return -1;
                int headerLen = (int)rawLen;
                var headers = new byte[headerLen];
                fs.Seek(headerStart, SeekOrigin.Begin);
                int readCount = fs.Read(headers, 0, headerLen);
                if (readCount != headerLen)
                    return -1;

                // ASCII decoding turns non-ASCII bytes into '?', which does not affect matching
                // the header name or its digits.
                string headerText = Encoding.ASCII.GetString(headers);
                // Multiline mode anchors the pattern to each header line, and ignore-case accepts
                // any capitalization. The trailing \s* also absorbs a CR before the line end. If
                // the header appears more than once, the first match is used.
                Match m = Regex.Match(headerText, @"(?im)^Content-Length\s*:\s*(\d+)\s*$");
                if (!m.Success)
                    return -1;

                int declared;
                if (!int.TryParse(m.Groups[1].Value, out declared))
                    return -1;

                return declared;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the index just past the first blank line, accepting either LF LF or CR LF CR LF.
        /// Example: "A: b\n\nbody" has LFs at 4 and 5, so the result is 6. The result is -1 when no
        /// blank line is found.
        /// </summary>
        static int FindHeaderEnd(byte[] bytes, int start, int maxExclusive)
        {
            try
            {
                for (int i = start; i < maxExclusive - 1; i++)
                {
                    if (bytes[i] == 10 && bytes[i + 1] == 10)
                        return i + 2;
                    if (i < maxExclusive - 3 &&
                        bytes[i] == 13 && bytes[i + 1] == 10 && bytes[i + 2] == 13 && bytes[i + 3] == 10)
                        return i + 4;
                }
            }
            catch { }

            return -1;
        }

        /// <summary>
        /// A separator is any line whose first five bytes are "From ". Shorter lines and
        /// out-of-range arguments never match, and an error counts as no match.
        /// </summary>
        static bool IsMboxSeparatorLine(byte[] bytes, int start, int count)
        {
            try
            {
                if (bytes == null || count < 5 || start < 0 || start + count > bytes.Length)
                    return false;

                if (bytes[start] == (byte)'F' && bytes[start + 1] == (byte)'r' && bytes[start + 2] == (byte)'o' &&
                    bytes[start + 3] == (byte)'m' && bytes[start + 4] == (byte)' ')
                    return true;

                string line = Encoding.ASCII.GetString(bytes, start, count);
                if (line.StartsWith("From MAILER-DAEMON", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reverses MBOXRD-style From-line escaping on message bodies: lines beginning with "&gt;From " become "From ".
        /// </summary>
        static byte[] UnescapeMboxRdBody(byte[] raw)
        {
            // Walks the bytes line by line (LF-terminated, with an optional CR before the LF) and
            // copies each line with its terminator. The first byte is dropped from any line whose
            // content starts with ">From ", and all other bytes are copied unchanged. Null or
            // empty input is returned as is, and any error returns the input unchanged.
            try
            {
                if (raw == null || raw.Length == 0)
                    return raw;

                var ms = new MemoryStream(raw.Length);
                int i = 0;
                int lineStart = 0;
                // The loop runs one step past the last byte so that a final line without an LF is
                // also written.
                while (i <= raw.Length)
                {
                    bool atEof = i == raw.Length;
                    bool isLf = !atEof && raw[i] == 10;

                    if (!atEof && !isLf)
                    {
                        i++;
                        continue;
                    }

                    int lineEndExclusive = atEof ? i : i + 1;
                    int lineLen = lineEndExclusive - lineStart;
                    int contentLen = lineLen;
                    // The trailing LF and CR are removed only to measure the content for the
                    // ">From " test. The write below still copies the whole line, terminator
                    // included.
                    if (contentLen > 0 && raw[lineStart + contentLen - 1] == 10)
                        contentLen--;
                    if (contentLen > 0 && raw[lineStart + contentLen - 1] == 13)
                        contentLen--;

                    bool rd = false;
                    if (contentLen >= 6 && raw[lineStart] == 62 && raw[lineStart + 1] == 70 &&
                        raw[lineStart + 2] == 114 && raw[lineStart + 3] == 111 && raw[lineStart + 4] == 109 &&
                        raw[lineStart + 5] == 32)
                        rd = true;

                    int writeStart = lineStart + (rd ? 1 : 0);
                    int writeLen = lineEndExclusive - writeStart;
                    if (writeLen > 0)
                        ms.Write(raw, writeStart, writeLen);

                    lineStart = i + 1;
                    i++;
                }

                return ms.ToArray();
            }
            catch
            {
                return raw;
            }
        }
    }
}

/*
 * Rebuilds one raw email so it can be parsed. First it strips zero bytes, decodes with
 * MimeEncoding's byte-preserving mapping, changes every line ending to CRLF, and makes sure a
 * blank line divides headers from body. It then fixes the two halves separately and joins them
 * with one blank line. Basic adds missing standard headers and quotes body lines that start with
 * "From "; Deep also fixes transfer encoding, base64 line length, a missing multipart terminator
 * and Content-Length. Each fix adds a short phrase to a shared StringBuilder, and the phrases come
 * back through actions.
 */
namespace MBoxToPstConverter
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    internal static class RepairEngine
    {
        public static byte[] RepairEmail(byte[] rawEmailBytes, int index, RepairLevel level, out string actions)
        {
            actions = string.Empty;
            // Null input gives an empty array. None gives back the input array itself. In both
            // cases actions stays empty.
            if (rawEmailBytes == null) return new byte[0];
            if (level == RepairLevel.None) return rawEmailBytes;

            var actSb = new StringBuilder();

            byte[] cleaned = RemoveNullBytes(rawEmailBytes, actSb);

            // Decoded with the same mapping the result is encoded back with at the end.
            string text = MimeEncoding.BytesToPreservingString(cleaned);
            // Line endings must be CRLF before the separator check and the split, because both
            // search for "\r\n\r\n".
            text = NormalizeNewLines(text);
            text = EnsureHeaderBodySeparator(text, actSb);

            string headers, body;
            // Split at the first blank line. The separator step above makes sure one exists
            // wherever its guesses find a body.
            SplitHeaderBody(text, out headers, out body);

            bool deep = level == RepairLevel.Deep;

            headers = EnsureRequiredHeaders(headers, deep, actSb);
            body = FixFromInsideBody(body, actSb);

            if (deep)
            {
                // EnsureRequiredHeaders has already added a missing Content-Transfer-Encoding, so
                // in practice this step only upgrades 7bit.
                headers = FixCharsetAndTransferEncoding(headers, actSb);
                body = FixBase64LinesIfNeeded(headers, body, actSb);
                body = FixMultipartBoundaryIfNeeded(headers, body, actSb);
                // Content-Length is recomputed last, so it counts the body as it is written, after
                // base64 rewrapping and boundary closing.
                headers = FixContentLength(headers, body, actSb);
            }

            // Exactly one blank line is written between the two halves, whatever was there before.
            string rebuilt = headers + "\r\n\r\n" + body;
            actions = actSb.ToString().Trim();
            // Basic and Deep always return non-empty actions text.
            if (actions.Length == 0) actions = "No major repairs needed";

            return MimeEncoding.PreservingStringToBytes(rebuilt);
        }

        /// <summary>
        /// The first pass counts zero bytes so the result can be sized exactly, and so the input
        /// array can be returned as it is when there are none. Example: 41 00 42 gives a count of 1
        /// and the result 41 42.
        /// </summary>
        private static byte[] RemoveNullBytes(byte[] data, StringBuilder act)
        {
            int count = 0;
            for (int i = 0; i < data.Length; i++)
                if (data[i] == 0) count++;

            if (count == 0)
                return data;

            byte[] result = new byte[data.Length - count];
            int pos = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0) continue;
                result[pos++] = data[i];
            }

            AppendAction(act, "Null bytes removed");
            return result;
        }

        private static string DecodeToString(byte[] data)
        {
            return MimeEncoding.BytesToPreservingString(data);
        }

        private static string NormalizeNewLines(string text)
        {
            // CRLF is reduced to LF first so it does not turn into two breaks, then a lone CR
            // becomes LF, then every LF becomes CRLF. Example: "a\r\nb\rc\nd" becomes
            // "a\r\nb\r\nc\r\nd". Null becomes an empty string.
            return (text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
        }

        private static void SplitHeaderBody(string text, out string headers, out string body)
        {
            headers = string.Empty;
            body = string.Empty;
            if (string.IsNullOrEmpty(text)) return;

            // Example: for "Subject: x\r\n\r\nHi", idx is 10, so headers is "Subject: x" and body
            // is "Hi". Text with no blank line becomes all headers with an empty body.
            int idx = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (idx < 0)
            {
                headers = text;
                body = string.Empty;
                return;
            }

            headers = text.Substring(0, idx);
            body = (idx + 4) <= text.Length ? text.Substring(idx + 4) : string.Empty;
        }

        private static string EnsureHeaderBodySeparator(string text, StringBuilder act)
        {
            try
            {
                if (string.IsNullOrEmpty(text)) return text;
                // Text that already has a blank line is left alone, even if that blank line sits
                // inside the body.
                if (text.Contains("\r\n\r\n")) return text;

                // First guess: the headers end after the Content-Type line, its folded
                // continuation lines and any headers that follow it, and a blank line is inserted
                // just after the last newline among them.
                int contentTypeStart = text.IndexOf("Content-Type:", StringComparison.OrdinalIgnoreCase);
                if (contentTypeStart >= 0)
                {
                    int line = text.IndexOf("\n", contentTypeStart, StringComparison.Ordinal);
                    Regex moreHeader = new Regex("\\G([ \\t]|[A-Za-z0-9-]+\\s*:)");
                    // The \G anchor tests only the start of the next line: a leading space or tab
                    // (a folded line) or Name: keeps it among the headers, so a body line shaped
                    // like "Note: hi" also counts as a header. Example: "Content-Type:
                    // text/plain\r\n charset=x\r\nHello" inserts the blank line before "Hello".
                    // When Content-Type has no following newline, line is -1 and the fallback
                    // below runs.
                    while (line >= 0 && moreHeader.IsMatch(text, line + 1))
                        line = text.IndexOf("\n", line + 1, StringComparison.Ordinal);
                    // Skipped when these lines run to the end, because there would be no body to
                    // separate.
                    if (line >= 0 && (line + 1) < text.Length)
                    {
                        text = text.Insert(line + 1, "\r\n");
                        AppendAction(act, "Blank line headers/body inserted");
                        return text;
                    }
                }

                // Fallback: the first line that is neither blank nor starts with Name: begins the
                // body. A folded continuation line counts as such a line.
                string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // A single line cannot be divided, so it is left to be treated as all headers.
                if (lines.Length < 2) return text;

                Regex headerPattern = new Regex("^[A-Za-z0-9-]+\\s*:", RegexOptions.Compiled);
                // If every line is blank or looks like a header, no line is inserted and the text
                // comes back unchanged.
                for (int i = 0; i < lines.Length; i++)
                {
                    string candidate = lines[i];
                    if (!headerPattern.IsMatch(candidate) && !string.IsNullOrWhiteSpace(candidate))
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int j = 0; j < i; j++) sb.Append(lines[j]).Append("\r\n");
                        sb.Append("\r\n");
                        for (int j = i; j < lines.Length; j++) sb.Append(lines[j]).Append(j == lines.Length - 1 ? string.Empty : "\r\n");
                        AppendAction(act, "Blank line headers/body inserted (heuristic)");
                        return sb.ToString();
                    }
                }
            }
            catch { }

            return text;
        }

        /// <summary>
        /// Each missing header goes in through InsertHeader just after the first header line, so
        /// headers added later end up above those added earlier. HasHeader needs a colon, so an
        /// mbox "From sender date" line does not count as From.
        /// </summary>
        private static string EnsureRequiredHeaders(string headers, bool deep, StringBuilder act)
        {
            string h = headers ?? string.Empty;

            if (!HasHeader(h, "Subject"))
            {
                h = InsertHeader(h, "Subject: (no subject)");
                AppendAction(act, "Missing Subject added");
            }
            if (!HasHeader(h, "From"))
            {
                h = InsertHeader(h, "From: unknown@local");
                AppendAction(act, "Missing From added");
            }
            if (!HasHeader(h, "Date"))
            {
                // Filled with the time of the repair in UTC, in day, date, time and +0000 form,
                // using invariant culture so day and month names stay in English.
                h = InsertHeader(h, "Date: " + DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture));
                AppendAction(act, "Missing Date added");
            }
            if (!HasHeader(h, "Message-ID"))
            {
                // A fresh GUID written as 32 hex digits gives each repaired message a distinct ID.
                h = InsertHeader(h, "Message-ID: <" + Guid.NewGuid().ToString("N") + "@repair.local>");
                AppendAction(act, "Missing Message-ID added");
            }
            if (!HasHeader(h, "MIME-Version"))
            {
                h = InsertHeader(h, "MIME-Version: 1.0");
                AppendAction(act, "Missing MIME-Version added");
            }
            if (!HasHeader(h, "Content-Type"))
            {
                h = InsertHeader(h, "Content-Type: text/plain");
                AppendAction(act, "Missing Content-Type added");
            }
            if (!HasHeader(h, "Content-Transfer-Encoding"))
            {
                h = InsertHeader(h, "Content-Transfer-Encoding: 8bit");
                AppendAction(act, "Missing Content-Transfer-Encoding added (8bit)");
            }

            return h;
        }

        private static string FixFromInsideBody(string body, StringBuilder act)
        {
            if (string.IsNullOrEmpty(body)) return body ?? string.Empty;

            string[] lines = body.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            bool changed = false;
            for (int i = 0; i < lines.Length; i++)
            {
                // The check is case-sensitive and only at the very start of a line, so an existing
                // ">From " is not quoted again. The ">" prefix is the mbox way to stop such a line
                // being read as the start of a new message.
                if (lines[i].StartsWith("From ", StringComparison.Ordinal))
                {
                    lines[i] = ">" + lines[i];
                    changed = true;
                }
            }

            if (changed) AppendAction(act, "Body 'From ' escaped");
            return string.Join("\r\n", lines);
        }

        private static string FixContentLength(string headers, string body, StringBuilder act)
        {
            string h = headers ?? string.Empty;
            if (!HasHeader(h, "Content-Length")) return h;
            // The length is counted in the preserving encoding the body is written with.
            int len = MimeEncoding.BytePreserving.GetByteCount(body ?? string.Empty);
            string cur = h;
            // Only an existing header whose value is all digits is rewritten; any other value is
            // left as it is. Example: a body of 120 bytes gives "Content-Length: 120".
            h = Regex.Replace(h, "(?im)^Content-Length\\s*:\\s*\\d+\\s*$", "Content-Length: " + len.ToString(CultureInfo.InvariantCulture));
            // Reported only when the text really changed, so a length that was already right adds
            // no action.
            if (!string.Equals(cur, h, StringComparison.Ordinal)) AppendAction(act, "Content-Length corrected");
            return h;
        }

        private static string FixCharsetAndTransferEncoding(string headers, StringBuilder act)
        {
            string h = headers ?? string.Empty;
            // Add a missing Content-Transfer-Encoding, or upgrade 7bit to 8bit
            if (!HasHeader(h, "Content-Transfer-Encoding"))
            {
                h = InsertHeader(h, "Content-Transfer-Encoding: 8bit");
                AppendAction(act, "Content-Transfer-Encoding added (8bit)");
            }
            else
            {
                string cur = h;
                // Only a value of exactly 7bit, in any case and with optional spaces, is changed;
                // base64, quoted-printable and other values stay. Multiline mode rewrites every
                // matching header line.
                h = Regex.Replace(h, "(?im)^Content-Transfer-Encoding:\\s*7bit\\s*$", "Content-Transfer-Encoding: 8bit");
                if (!string.Equals(cur, h, StringComparison.Ordinal)) AppendAction(act, "Content-Transfer-Encoding upgraded to 8bit");
            }

            return h;
        }

        private static string FixBase64LinesIfNeeded(string headers, string body, StringBuilder act)
        {
            try
            {
                if (string.IsNullOrEmpty(body)) return body ?? string.Empty;
                if (string.IsNullOrEmpty(headers)) return body;
                // Runs only when a top-level header line says base64 with nothing else on it.
                if (!Regex.IsMatch(headers, "(?im)^Content-Transfer-Encoding:\\s*base64\\s*$")) return body;

                string[] lines = body.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                StringBuilder sb = new StringBuilder();
                foreach (string raw in lines)
                {
                    string line = raw.Trim();
                    if (line.Length == 0)
                    {
                        sb.Append("\r\n");
                        continue;
                    }

                    // Preserve multipart delimiters and terminators as-is.
                    if (line.StartsWith("--", StringComparison.Ordinal))
                    {
                        sb.Append(raw).Append("\r\n");
                        continue;
                    }

                    // Internal whitespace is allowed and then removed, so "QUJD REVG" becomes
                    // "QUJDREVG". A short plain word such as "Hello" also matches, but it fits in
                    // one chunk and comes out the same.
                    bool isBase64 = Regex.IsMatch(line, "^[A-Za-z0-9+/=\\s]+$", RegexOptions.Compiled);
                    if (isBase64)
                    {
                        string compact = Regex.Replace(line, "\\s+", string.Empty);
                        if (compact.Length >= 4)
                        {
                            // Chunks of 76 characters, the MIME line limit for base64 text.
                            // Example: a 200-character line becomes lines of 76, 76 and 48
                            // characters.
                            for (int i = 0; i < compact.Length; i += 76)
                            {
                                int len = Math.Min(76, compact.Length - i);
                                sb.Append(compact.Substring(i, len)).Append("\r\n");
                            }
                            continue;
                        }
                    }

                    // Lines that do not look like base64, and lines shorter than 4 characters, are
                    // written untrimmed.
                    sb.Append(raw).Append("\r\n");
                }

                string result = sb.ToString();
                // Removes only the CRLF added after the last line. Example: "abc\r\n" splits to
                // "abc" and "", builds "abc\r\n\r\n", and ends as "abc\r\n", keeping the original
                // ending.
                if (result.EndsWith("\r\n", StringComparison.Ordinal))
                    result = result.Substring(0, result.Length - 2);
                // Reported once, and only when some line was actually rewrapped or trimmed.
                if (!string.Equals(result, body, StringComparison.Ordinal)) AppendAction(act, "Base64 line formatting fixed");
                return result;
            }
            catch
            {
                return body ?? string.Empty;
            }
        }

        private static string FixMultipartBoundaryIfNeeded(string headers, string body, StringBuilder act)
        {
            try
            {
                if (string.IsNullOrEmpty(body)) return body ?? string.Empty;
                if (string.IsNullOrEmpty(headers)) return body;

                if (!Regex.IsMatch(headers, "(?im)^Content-Type:\\s*multipart/"))
                    return body;

                // The boundary is searched for only on the Content-Type line itself, because .
                // does not cross a newline. It ends at a quote, a semicolon or the line end.
                Match m = Regex.Match(headers, "(?im)^Content-Type:.*boundary\\s*=\\s*\"?([^\";\\r\\n]+)\"?");
                if (!m.Success) return body;

                string boundary = m.Groups[1].Value.Trim();
                if (string.IsNullOrEmpty(boundary)) return body;

                string ending = "--" + boundary + "--";
                // A body that already has the terminator, or has no delimiter at all, is returned
                // as it is.
                if (body.IndexOf(ending, StringComparison.Ordinal) >= 0)
                    return body;

                string beginning = "--" + boundary;
                if (body.IndexOf(beginning, StringComparison.Ordinal) < 0)
                    return body;

                // Append final boundary marker when it is missing.
                string normalized = body.TrimEnd('\r', '\n');
                string repaired = normalized + "\r\n" + ending + "\r\n";
                AppendAction(act, "MIME boundary closing added");
                return repaired;
            }
            catch
            {
                return body ?? string.Empty;
            }
        }

        private static bool HasHeader(string headers, string headerName)
        {
            // Escaping keeps names like Content-Type literal. The match is case-insensitive at the
            // start of any header line, and spaces before the colon are allowed.
            return Regex.IsMatch(headers ?? string.Empty, "(?im)^" + Regex.Escape(headerName) + "\\s*:");
        }

        private static string InsertHeader(string headers, string header)
        {
            string h = headers ?? string.Empty;
            // Example: "X-A: 1\r\nX-B: 2" gets the new header between the two lines. A block with
            // no CRLF gets the header put in front of it, followed by CRLF.
            int idx = h.IndexOf("\r\n", StringComparison.Ordinal);
            if (idx >= 0)
                return h.Insert(idx + 2, header + "\r\n");

            return header + "\r\n" + h;
        }

        private static void AppendAction(StringBuilder sb, string a)
        {
            if (sb == null || string.IsNullOrWhiteSpace(a)) return;
            // Phrases are joined with "; ", for example "Null bytes removed; Missing Date added".
            if (sb.Length > 0) sb.Append("; ");
            sb.Append(a);
        }
    }
}

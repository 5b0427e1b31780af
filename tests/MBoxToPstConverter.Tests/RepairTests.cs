/*
 * Runs `RepairEngine.RepairEmail` at None, Basic and Deep on small broken messages, and checks
 * charset lookup in `MimeEncoding.CreateLoadOptions`. The `Repair` helper converts Latin-1 both
 * ways, so each byte is one character and byte counts such as Content-Length can be checked in the
 * text. The assertions show the output uses CRLF line ends, and that `actions` lists each change
 * made.
 */
using System.Text;
using MBoxToPstConverter;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    public class RepairTests
    {
        private static string Repair(string raw, RepairLevel level, out string actions)
        {
            // Latin-1 maps every byte to one character and back, so non-ASCII bytes survive the
            // round trip unchanged.
            byte[] bytes = RepairEngine.RepairEmail(Encoding.GetEncoding("iso-8859-1").GetBytes(raw), 0, level, out actions);
            return Encoding.GetEncoding("iso-8859-1").GetString(bytes);
        }

        [Fact]
        public void NoneReturnsItsInputUntouched()
        {
            byte[] raw = Encoding.ASCII.GetBytes("broken\nmessage");
            string actions;
            // At None the very same array comes back, not a copy, and no actions are reported.
            Assert.Same(raw, RepairEngine.RepairEmail(raw, 0, RepairLevel.None, out actions));
            Assert.Equal(string.Empty, actions);
        }

        [Fact]
        public void BasicAddsMissingHeadersAndTheBlankLineOnly()
        {
            string actions;
            // The body line follows the headers with no blank line, there is no Subject, and a
            // From header is present.
            string repaired = Repair("From: a@x\nContent-Transfer-Encoding: 7bit\nHello there\n", RepairLevel.Basic, out actions);

            Assert.Contains("\r\n\r\nHello there", repaired);
            Assert.Contains("Subject: (no subject)\r\n", repaired);
            Assert.Contains("MIME-Version: 1.0\r\n", repaired);
            Assert.Contains("Content-Type: text/plain\r\n", repaired);
            Assert.Contains("Message-ID: <", repaired);
            Assert.Contains("Date: ", repaired);
            Assert.Contains("Content-Transfer-Encoding: 7bit", repaired);
            Assert.Contains("Blank line headers/body inserted (heuristic)", actions);
            Assert.Contains("Missing Subject added", actions);
            // The existing From and Content-Transfer-Encoding are kept, and only missing headers
            // are added.
            Assert.DoesNotContain("Missing From added", actions);
        }

        [Fact]
        public void DeepFixesLengthEncodingBase64AndOpenBoundary()
        {
            string actions;
            string base64 = new string('A', 200);
            // The 200 base64 characters are on one line and Content-Length claims 999.
            string single = Repair("From: a@x\nSubject: s\nDate: x\nMessage-ID: <m>\nMIME-Version: 1.0\nContent-Type: application/octet-stream\nContent-Transfer-Encoding: base64\nContent-Length: 999\n\n" + base64 + "\n", RepairLevel.Deep, out actions);
            // 200 characters split into lines of 76, 76 and 48, each ending in CRLF: 78 + 78 + 50
            // = 206 bytes, which is the new Content-Length.
            Assert.Contains("Content-Length: 206\r\n", single);
            Assert.EndsWith("\r\n\r\n" + new string('A', 76) + "\r\n" + new string('A', 76) + "\r\n" + new string('A', 48) + "\r\n", single);
            Assert.Contains("Base64 line formatting fixed", actions);

            string latin = Repair("From: a@x\nSubject: s\nDate: x\nMessage-ID: <m>\nMIME-Version: 1.0\nContent-Type: text/plain; charset=iso-8859-1\nContent-Length: 1\n\nCaf\u00e9\n", RepairLevel.Deep, out actions);
            // "Café" plus CRLF is 6 bytes, because é is one byte in the Latin-1 body.
            Assert.Contains("Content-Length: 6\r\n", latin);

            // A multipart message declared 7bit whose only part is never closed by "--b1--".
            string multipart = Repair("From: a@x\nSubject: s\nDate: x\nMessage-ID: <m>\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"b1\"\nContent-Transfer-Encoding: 7bit\n\n--b1\nContent-Type: text/plain\n\npart\n", RepairLevel.Deep, out actions);
            // The declared 7bit becomes 8bit, and the closing boundary is appended after the last
            // part.
            Assert.Contains("Content-Transfer-Encoding: 8bit\r\n", multipart);
            Assert.EndsWith("part\r\n--b1--\r\n", multipart);
            Assert.Contains("MIME boundary closing added", actions);
        }

        [Fact]
        public void LoadOptionsTakeTheDeclaredCharsetOrItsAlias()
        {
            // The charset is found when quoted and uppercase; gb2312 resolves to gb18030,
            // ks_c_5601-1987 to euc-kr, and an unknown name gives null.
            Assert.Equal("iso-8859-2", Preferred("Content-Type: text/plain; charset=\"ISO-8859-2\"\n\nx").WebName);
            Assert.Equal(Encoding.GetEncoding("gb18030").WebName, Preferred("Content-Type: text/plain; charset=gb2312\n\nx").WebName);
            Assert.Equal(Encoding.GetEncoding("euc-kr").WebName, Preferred("Content-Type: text/plain; charset=ks_c_5601-1987\n\nx").WebName);
            Assert.Null(Preferred("Content-Type: text/plain; charset=x-no-such-charset\n\nx"));
        }

        private static Encoding Preferred(string raw)
        {
            return MimeEncoding.CreateLoadOptions(Encoding.ASCII.GetBytes(raw)).PrefferedTextEncoding;
        }
    }
}

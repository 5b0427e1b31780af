/*
 * Checks how `MailboxReadPipeline`, `MboxBinaryReader`, `MailboxDetector` and `EmlFolderReader`
 * split mailbox files and folders into message blocks. Each test writes Latin-1 files to a
 * `TempDir` and reads them back with `TestFiles.ReadBlocks`, which compares each block as
 * byte-exact text. The cases cover LF and CRLF separators, Content-Length, mboxrd unescaping, the
 * line-reader fallback, detection, proprietary .mbx stores and Maildir and .eml trees. Callback
 * tests check that returning false stops the read after the first message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MBoxToPstConverter;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    public class ReadingTests
    {
        /// <summary>Non-text bytes with no line break, enough to fill the 8 KB detection probe.</summary>
        private static readonly string BinaryPrefix = new string(Enumerable.Range(0, 8300).Select(i => (char)(1 + i % 8)).ToArray());

        [Fact]
        public void MboxSeparatorsAfterLfAndCrLfSplitMessages()
        {
            using (TempDir dir = new TempDir())
            {
                // The second separator line ends in CRLF, and "From here" in the first body does
                // not start a line, so it must not split a message.
                string path = dir.Write("a.mbox",
                    "From a@x Mon Jan  1 00:00:00 2024\nSubject: one\n\nbody From here\n" +
                    "From b@x Mon Jan  1 00:00:00 2024\r\nSubject: two\r\n\r\nbody\r\n" +
                    "From c@x Mon Jan  1 00:00:00 2024\nSubject: three\n\nlast\n");
                List<string> blocks = TestFiles.ReadBlocks(path);
                // Each block starts after its separator line, and the second keeps its CRLF
                // endings untouched.
                Assert.Equal(new[] { "Subject: one\n\nbody From here\n", "Subject: two\r\n\r\nbody\r\n", "Subject: three\n\nlast\n" }, blocks);

                // A callback that asks to stop at the first message is not called again.
                int calls = 0;
                // Calling the binary reader directly checks that its own loop stops, not just the
                // pipeline's.
                MboxBinaryReader.ReadMboxEmailBlocksBinarySafe(path, block => { calls++; return false; });
                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void ContentLengthShortensButNeverPassesTheNextSeparator()
        {
            using (TempDir dir = new TempDir())
            {
                // The first message's Content-Length is 5, so its block is only "hello". The
                // second claims 999 bytes, which would run into the third message.
                string path = dir.Write("a.mbox",
                    "From a@x\nContent-Length: 5\n\nhello junk after\n" +
                    "From b@x\nContent-Length: 999\n\nshort\n" +
                    "From c@x\nSubject: c\n\nc\n");
                List<string> blocks = TestFiles.ReadBlocks(path);
                Assert.Equal("Content-Length: 5\n\nhello", blocks[0]);
                // The second block still ends at the next separator, and there are still three
                // blocks.
                Assert.Equal("Content-Length: 999\n\nshort\n", blocks[1]);
                Assert.Equal(3, blocks.Count);
            }
        }

        [Fact]
        public void EscapedFromLinesLoseOneQuoteMark()
        {
            using (TempDir dir = new TempDir())
            {
                // Only a line starting with exactly one '>' before "From" is unescaped. ">>From"
                // and "> From" stay as written.
                string path = dir.Write("a.mbox", "From a@x\nSubject: s\n\n>From one\n>>From two\n> From three\n");
                Assert.Equal("Subject: s\n\nFrom one\n>>From two\n> From three\n", TestFiles.ReadBlocks(path).Single());
            }
        }

        [Fact]
        public void FileWithoutSeparatorIsReadByTheLineFallback()
        {
            using (TempDir dir = new TempDir())
            {
                // A separator line past 8 KB is never one for the binary reader, but the line
                // reader still starts a message there.
                string path = dir.Write("long.mbox", "From " + new string('x', 9000) + "\nSubject: long\n\nbody\n");
                string block = TestFiles.ReadBlocks(path).Single();
                // Unlike the binary reader's blocks, the line fallback keeps the "From " line at
                // the start of its block.
                Assert.StartsWith("From xxx", block);
                Assert.Contains("Subject: long", block);
            }
        }

        [Fact]
        public void DetectorTellsMailboxKindsApart()
        {
            using (TempDir dir = new TempDir())
            {
                // `X-Mozilla-Status` alone gives `DefaultMbox`; with a Content-Length header added
                // the file counts as `ThunderbirdLike`.
                Assert.Equal(MailboxKind.ThunderbirdLike, MailboxDetector.Detect(dir.Write("tb", "From a@x\nX-Mozilla-Status: 0001\nContent-Length: 4\n\nbody\n")));
                Assert.Equal(MailboxKind.DefaultMbox, MailboxDetector.Detect(dir.Write("moz", "From a@x\nX-Mozilla-Status: 0001\n\nbody\n")));
                Assert.Equal(MailboxKind.DefaultMbox, MailboxDetector.Detect(dir.Write("plain", "From a@x\nSubject: a\n\na\nFrom b@x\nSubject: b\n\nb\n")));
                // The binary prefix in an .mbx file makes it `ProprietaryMbx`, and plain text with
                // no separator is `Unknown`.
                Assert.Equal(MailboxKind.ProprietaryMbx, MailboxDetector.Detect(dir.Write("a.mbx", BinaryPrefix)));
                Assert.Equal(MailboxKind.Unknown, MailboxDetector.Detect(dir.Write("notes.txt", "just some notes\n")));
            }
        }

        [Fact]
        public void ProprietaryMbxMessagesArriveAsEmlFiles()
        {
            using (TempDir dir = new TempDir())
            {
                // The mbox text after the binary prefix starts on its own line, so the .mbx path
                // finds two messages that are handed over as prepared .eml files.
                string path = dir.Write("store.mbx", BinaryPrefix + "\nFrom a@x\nSubject: One\n\n>From body\nFrom b@x\nSubject: Two\n\nsecond\n");
                List<MboxEmailBlock> blocks = new List<MboxEmailBlock>();
                List<string> texts = TestFiles.ReadBlocks(path, blocks);
                Assert.All(blocks, b => Assert.EndsWith(".eml", b.PreparedEmlPath));
                Assert.Equal(2, texts.Count);
                Assert.Contains("Subject: One", texts[0]);
                Assert.Contains("From body", texts[0]);
                // The escaped ">From body" line arrives unescaped inside the .eml.
                Assert.DoesNotContain(">From body", texts[0]);
                Assert.Contains("Subject: Two", texts[1]);

                int calls = 0;
                // This callback deletes the prepared file itself, as a consumer must, and
                // returning false stops the read after one message.
                MailboxReadPipeline.ReadEmailBlocks(path, block => { calls++; File.Delete(block.PreparedEmlPath); return false; });
                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void ProprietaryMbxFallsThroughToTheBinaryReaderWhenTheStandInFindsNone()
        {
            using (TempDir dir = new TempDir())
            {
                // Carriage returns alone end these lines, so the mboxrd reader sees no separator.
                string path = dir.Write("mac.mbx", BinaryPrefix + "\rFrom a@x\rSubject: Cr\r\rbody\r");
                List<MboxEmailBlock> blocks = new List<MboxEmailBlock>();
                List<string> texts = TestFiles.ReadBlocks(path, blocks);
                Assert.NotNull(blocks.Single().RawBytes);
                // The separator line is dropped and the bare CRs in the body are kept as they are.
                Assert.Equal("Subject: Cr\r\rbody\r", texts.Single());
            }
        }

        [Fact]
        public void MaildirReadsNestedStoresCurBeforeNewAndSkipsTmp()
        {
            using (TempDir dir = new TempDir())
            {
                dir.Write("box/cur/b", "Subject: b\n\nb\n");
                // Capital "A" is listed before "b", and every `cur` file comes before any `new`
                // file.
                dir.Write("box/cur/A", "Subject: a\n\na\n");
                dir.Write("box/new/c", "Subject: c\n\nc\n");
                dir.Write("box/tmp/t", "Subject: tmp\n\nt\n");
                dir.Write("box/.Sub/cur/d", "Subject: d\n\nd\n");
                // This gives the nested .Sub store both `cur` and `new`, like the top-level box.
                Directory.CreateDirectory(Path.Combine(dir.Path, "box/.Sub/new"));
                // A store nested under .Sub's `tmp` is skipped along with `tmp` itself, so "x" and
                // "tmp" never appear.
                dir.Write("box/.Sub/tmp/.Hidden/cur/x", "Subject: x\n\nx\n");
                Directory.CreateDirectory(Path.Combine(dir.Path, "box/.Sub/tmp/.Hidden/new"));

                List<string> blocks = TestFiles.ReadBlocks(Path.Combine(dir.Path, "box"));
                Assert.Equal(new[] { "Subject: a", "Subject: b", "Subject: c", "Subject: d" }, blocks.Select(b => b.Split('\n')[0]));
            }
        }

        [Fact]
        public void EmlFolderCountsMessageExtensionsAndMaildirsInside()
        {
            using (TempDir dir = new TempDir())
            {
                dir.Write("b.EML", "Subject: b\n\n");
                dir.Write("a.emlx", "Subject: a\n\n");
                dir.Write("c.wdseml", "Subject: c\n\n");
                dir.Write("notes.txt", "not mail");
                dir.Write("box/cur/1", "Subject: 1\n\n");
                dir.Write("box/new/2", "Subject: 2\n\n");
                dir.Write("box/tmp/3", "Subject: 3\n\n");

                // The extension match ignores case and the result is sorted by name; notes.txt and
                // the Maildir files are not direct messages.
                Assert.Equal(new[] { "a.emlx", "b.EML", "c.wdseml" }, EmlFolderReader.ListDirectMessageFiles(dir.Path).Select(Path.GetFileName));
                // Five messages: three direct files plus box/cur/1 and box/new/2. box/tmp/3 is not
                // counted.
                Assert.Equal(5, EmlFolderReader.CountTree(dir.Path));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MBoxToPstConverter;
using Xunit;

// Static state (the log session, the catalogue) and WinForms want one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MBoxToPstConverter.Tests
{
    /// <summary>A scratch folder per test, removed afterwards.</summary>
    internal sealed class TempDir : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mbxtest_" + Guid.NewGuid().ToString("N"));

        public TempDir()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>Writes text byte for byte (Latin-1) at a relative path, making its folders.</summary>
        public string Write(string relative, string text)
        {
            string full = System.IO.Path.Combine(Path, relative);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllBytes(full, Encoding.GetEncoding("iso-8859-1").GetBytes(text));
            return full;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch { }
        }
    }

    internal static class TestFiles
    {
        /// <summary>
        /// Each block the pipeline hands over, as Latin-1 text; a prepared .eml file is read and
        /// deleted, as its consumer must.
        /// </summary>
        public static List<string> ReadBlocks(string path, List<MboxEmailBlock> blocks = null)
        {
            List<string> texts = new List<string>();
            MailboxReadPipeline.ReadEmailBlocks(path, block =>
            {
                if (blocks != null) blocks.Add(block);
                byte[] bytes = block.RawBytes;
                if (bytes == null)
                {
                    bytes = File.ReadAllBytes(block.PreparedEmlPath);
                    File.Delete(block.PreparedEmlPath);
                }
                texts.Add(Encoding.GetEncoding("iso-8859-1").GetString(bytes));
                return true;
            });
            return texts;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Once a window of type T opens (a modal one runs its own loop), hands it to read and
        /// closes it; what read returns is kept for the test to assert after the modal call.
        /// </summary>
        public static Func<TResult> WhenOpen<T, TResult>(Func<T, TResult> read) where T : Form
        {
            TResult result = default(TResult);
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (!(open is T form)) continue;
                    timer.Stop();
                    result = read(form);
                    if (form.Visible) form.Close();
                    return;
                }
            };
            timer.Start();
            return () => { timer.Dispose(); return result; };
        }
    }
}

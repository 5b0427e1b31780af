using System;
using System.IO;
using MBoxToPstConverter;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    public class LangTests
    {
        [Fact]
        public void CatalogueFileRulesAndUnknownCodes()
        {
            // Initialize sets Lang.Folder.
            Lang.Initialize();
            string path = Path.Combine(Lang.Folder, "xq.txt");
            // File rules: lines starting with # or ; are skipped. A line splits at its first '='
            // only. \n becomes a new line. An empty value falls back to the key. Keys and values
            // are trimmed, and the later duplicate wins.
            File.WriteAllLines(path, new[]
            {
                "# Comment=not a key",
                "; Other=not a key",
                "Equation=a=b",
                "Two lines=first\\nsecond",
                "Untranslated=",
                "Twice=early",
                "  Twice  =  late  ",
            });
            try
            {
                // The code is lower-cased before the file is looked up.
                Lang.Load("XQ");
                Assert.Equal("xq", Lang.CurrentCode);
                Assert.Equal("a=b", Lang.T("Equation"));
                Assert.Equal("first" + Environment.NewLine + "second", Lang.T("Two lines"));
                Assert.Equal("Untranslated", Lang.T("Untranslated"));
                Assert.Equal("late", Lang.T("Twice"));
                Assert.Equal("# Comment", Lang.T("# Comment"));
                Assert.Equal("; Other", Lang.T("; Other"));

                // With no file for the code, every key returns itself.
                Lang.Load("qz");
                Assert.Equal("Equation", Lang.T("Equation"));
                Assert.Equal("Exit", Lang.T("Exit"));
            }
            finally
            {
                File.Delete(path);
                // English is restored so other tests see the default catalogue.
                Lang.Load("en");
            }
        }

        [Fact]
        public void AvailableCodesPutThePreferredOnesFirst()
        {
            Lang.Initialize();
            string[] extra = { Path.Combine(Lang.Folder, "aa.txt"), Path.Combine(Lang.Folder, "fr.txt") };
            foreach (string file in extra) File.WriteAllText(file, "File=x");
            try
            {
                string[] codes = Lang.AvailableLanguageCodes();
                // en, fr and de come first whatever files exist, and other codes follow.
                Assert.Equal(new[] { "en", "fr", "de" }, new[] { codes[0], codes[1], codes[2] });
                Assert.Contains("aa", codes);
                // A readme file is not taken as a language code.
                Assert.DoesNotContain("readme", codes);
            }
            finally
            {
                foreach (string file in extra) File.Delete(file);
            }
        }

        [Fact]
        public void SetLanguageSavesTheCodeThatInitializeReadsBack()
        {
            try
            {
                // The code is trimmed, lower-cased and saved.
                Lang.SetLanguage(" DE ");
                // Load switches language without saving, so Initialize must bring back the saved
                // "de".
                Lang.Load("en");
                Lang.Initialize();
                Assert.Equal("de", Lang.CurrentCode);
                Assert.Equal("Datei", Lang.T("File"));
            }
            finally
            {
                Lang.SetLanguage("en");
            }
        }
    }
}

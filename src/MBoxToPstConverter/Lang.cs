/*
 * Translates interface strings by looking up their English text in a per-language map, loaded from
 * plain-text files in a folder beside the executable, and remembers the chosen language in a
 * config file. Initialize creates any missing default files, reads the saved code and calls Load,
 * which clears and refills the shared map. T answers from that map and falls back to the English
 * text itself, so a missing or partial file only leaves strings untranslated. SetLanguage reloads
 * and saves the choice, while AvailableLanguageCodes and DisplayName supply codes and labels built
 * from whatever files the folder holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MBoxToPstConverter
{
    /// <summary>
    /// Lightweight multi-language UI catalogs. English text is the key.
    /// Put translation files in the "lang" folder next to the EXE (e.g. de.txt, fr.txt, es.txt).
    /// </summary>
    internal static class Lang
    {
        /// <summary>
        /// Shared translation table from English key to translated text. Ordinal comparison means a
        /// key matches only when its case, spacing and punctuation are identical. Load clears it
        /// and TryLoadFile fills it, so it holds one language at a time.
        /// </summary>
        private static readonly Dictionary<string, string> _map = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Normalized code of the loaded language. It starts as English, so T already works before
        /// Initialize is called.
        /// </summary>
        private static string _code = "en";
        /// <summary>
        /// Cached lang folder path, computed on the first read of Folder.
        /// </summary>
        private static string _folder;

        public static string CurrentCode
        {
            get { return _code; }
        }

        public static string Folder
        {
            get
            {
                // The path is computed once and cached. If reading the startup path throws, the
                // relative path "lang" is used, which resolves against the process working
                // directory.
                if (!string.IsNullOrEmpty(_folder)) return _folder;
                try
                {
                    _folder = Path.Combine(Application.StartupPath, "lang");
                }
                catch
                {
                    _folder = "lang";
                }
                return _folder;
            }
        }

        public static void Initialize()
        {
            // Default files are created before the saved code is read, so a fresh setup already
            // has the seeded German file when that language is loaded. Any failure leaves English
            // with an empty map, where T returns keys unchanged.
            try
            {
                EnsureLanguageFiles();
                string saved = ReadSavedCode();
                Load(saved);
            }
            catch
            {
                _code = "en";
                _map.Clear();
            }
        }

        /// <summary>Load language code: "en", "de", "fr", "es", etc.</summary>
        public static void Load(string code)
        {
            // Blank or null falls back to English. Trimming and lowercasing make "  DE " load
            // lang\de.txt and store "de" as the current code.
            if (string.IsNullOrWhiteSpace(code)) code = "en";
            code = code.Trim().ToLowerInvariant();
            _code = code;
            // The map is cleared first so entries from the previous language never carry over. If
            // the file is missing, the map stays empty and every string shows in English.
            _map.Clear();

            // English still reads en.txt, so that file can hold English=English overrides of UI
            // wording.
            if (string.Equals(code, "en", StringComparison.OrdinalIgnoreCase))
            {
                TryLoadFile(Path.Combine(Folder, "en.txt"));
                return;
            }

            TryLoadFile(Path.Combine(Folder, code + ".txt"));
        }

        public static void SetLanguage(string code)
        {
            // Load normalizes the code first, so the config file receives the trimmed, lowercase
            // form.
            Load(code);
            SaveCode(_code);
        }

        /// <summary>Translate English key; returns key when no translation exists.</summary>
        public static string T(string english)
        {
            // Null becomes an empty string, and an empty key is returned as is.
            if (string.IsNullOrEmpty(english)) return english ?? string.Empty;
            // Fast path for English with no overrides loaded, which skips the dictionary lookup.
            if (string.Equals(_code, "en", StringComparison.OrdinalIgnoreCase) && _map.Count == 0)
                return english;

            string v;
            // An empty translation in a file, for example "Help=", counts as missing, so the
            // English key is shown instead of a blank label.
            if (_map.TryGetValue(english, out v) && !string.IsNullOrEmpty(v))
                return v;

            return english;
        }

        /// <summary>Language codes: English first, then preferred languages, then others.</summary>
        public static string[] AvailableLanguageCodes()
        {
            // English is always present, even with no folder or files, so the result is never
            // empty.
            var list = new List<string>();
            list.Add("en");

            try
            {
                if (Directory.Exists(Folder))
                {
                    // Every .txt file name is taken as a code and lowercased. "en" is already
                    // listed and the README file is excluded. Directory errors are swallowed,
                    // leaving whatever was collected so far.
                    var files = Directory.GetFiles(Folder, "*.txt");
                    for (int i = 0; i < files.Length; i++)
                    {
                        var name = Path.GetFileNameWithoutExtension(files[i]);
                        if (string.IsNullOrEmpty(name)) continue;
                        name = name.ToLowerInvariant();
                        if (name == "en") continue;
                        if (name == "readme") continue;
                        if (!list.Contains(name)) list.Add(name);
                    }
                }
            }
            catch
            {
            }

            // Preferred order for menu, then the rest.
            string[] preferred = new string[] { "en", "es", "fr", "de", "it", "pt", "ru", "ja", "ko", "zh", "zh-tw", "nl", "sv", "tr", "pl", "vi", "ar" };
            // Known codes come first in the preferred order, followed by the rest in the order the
            // files were listed. Example: de.txt, hi.txt and fr.txt give en, de, hi, fr, which is
            // reordered to en, fr, de, hi.
            var ordered = new List<string>();
            for (int p = 0; p < preferred.Length; p++)
            {
                if (list.Contains(preferred[p])) ordered.Add(preferred[p]);
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (!ordered.Contains(list[i])) ordered.Add(list[i]);
            }
            return ordered.ToArray();
        }

        public static string DisplayName(string code)
        {
            if (string.IsNullOrEmpty(code)) return "English";
            // Lookup ignores case. A code with no entry is shown uppercased, so a file named
            // fi.txt appears as "FI".
            switch (code.ToLowerInvariant())
            {
                case "en": return "English";
                case "es": return "Español (Spanish)";
                case "fr": return "Français (French)";
                case "de": return "Deutsch (German)";
                case "it": return "Italiano (Italian)";
                case "pt": return "Português (Brasil)";
                case "ru": return "Русский (Russian)";
                case "ja": return "日本語 (Japanese)";
                case "ko": return "한국어 (Korean)";
                case "zh": return "中文简体 (Simplified Chinese)";
                case "zh-tw": return "中文繁體 (Traditional Chinese)";
                case "nl": return "Nederlands (Dutch)";
                case "sv": return "Svenska (Swedish)";
                case "tr": return "Türkçe (Turkish)";
                case "pl": return "Polski (Polish)";
                case "vi": return "Tiếng Việt (Vietnamese)";
                case "ar": return "العربية (Arabic)";
                case "hi": return "हिन्दी (Hindi)";
                default: return code.ToUpperInvariant();
            }
        }

        private static void TryLoadFile(string path)
        {
            try
            {
                // A missing file is ignored and the map stays empty.
                if (!File.Exists(path)) return;
                // The file is read as UTF-8. The reader removes the byte order mark that
                // EnsureLanguageFiles writes, so the mark does not end up in the first key.
                var lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    var line = lines[i];
                    if (string.IsNullOrEmpty(line)) continue;
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    // After trimming, lines starting with # or ; are treated as comments.
                    if (line.StartsWith("#", StringComparison.Ordinal) || line.StartsWith(";", StringComparison.Ordinal))
                        continue;

                    // The line is split at the first '='. Keys cannot contain '=', but values may,
                    // and a line beginning with '=' has no key and is skipped. Example: "Save
                    // As...=Speichern unter..." gives the key "Save As...".
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;

                    string key = line.Substring(0, eq).Trim();
                    string val = line.Substring(eq + 1).Trim();
                    if (key.Length == 0) continue;

                    // A backslash followed by n in a value becomes a real line break. A repeated
                    // key overwrites the earlier value, so the last line wins.
                    val = val.Replace("\\n", Environment.NewLine);
                    _map[key] = val;
                }
            }
            catch
            {
            }
        }

        private static string ConfigPath()
        {
            // The config file sits directly beside the executable, not inside the lang folder.
            return Path.Combine(Application.StartupPath, "language.cfg");
        }

        private static string ReadSavedCode()
        {
            try
            {
                string p = ConfigPath();
                if (!File.Exists(p)) return "en";
                var raw = File.ReadAllText(p, Encoding.UTF8).Trim();
                if (string.IsNullOrEmpty(raw)) return "en";
                // Accepts both the "Language=de" form that SaveCode writes and a bare code such as
                // "de". Load then normalizes the result.
                if (raw.StartsWith("Language=", StringComparison.OrdinalIgnoreCase))
                    raw = raw.Substring("Language=".Length).Trim();
                return raw;
            }
            catch
            {
                return "en";
            }
        }

        private static void SaveCode(string code)
        {
            try
            {
                // Write failures are ignored, so the chosen language then lasts only for the
                // current session.
                File.WriteAllText(ConfigPath(), "Language=" + (code ?? "en"), Encoding.UTF8);
            }
            catch
            {
            }
        }

        private static void EnsureLanguageFiles()
        {
            try
            {
                if (!Directory.Exists(Folder))
                    Directory.CreateDirectory(Folder);

                string enPath = Path.Combine(Folder, "en.txt");
                string dePath = Path.Combine(Folder, "de.txt");
                string readme = Path.Combine(Folder, "README.txt");

                // Each default file is written only when absent, so edited files are never
                // overwritten. UTF8Encoding(true) writes a byte order mark at the start.
                if (!File.Exists(enPath))
                    File.WriteAllText(enPath, DefaultEnglishFile(), new UTF8Encoding(true));

                if (!File.Exists(dePath))
                    File.WriteAllText(dePath, DefaultGermanFile(), new UTF8Encoding(true));

                if (!File.Exists(readme))
                    File.WriteAllText(readme, DefaultReadme(), new UTF8Encoding(true));
            }
            catch
            {
            }
        }

        private static string DefaultReadme()
        {
            // Builds the instructions written to README.txt. AvailableLanguageCodes skips that
            // file by name.
            var sb = new StringBuilder();
            sb.AppendLine("Bellano language files");
            sb.AppendLine();
            sb.AppendLine("How it works:");
            sb.AppendLine("1. English text is the key.");
            sb.AppendLine("2. In de.txt write: English text=German text");
            sb.AppendLine("3. Example: Export Now=Jetzt exportieren");
            sb.AppendLine("4. To add a new language, create fr.txt / es.txt the same way.");
            sb.AppendLine("5. Restart the app after changing language files.");
            sb.AppendLine();
            sb.AppendLine("Lines starting with # are comments.");
            sb.AppendLine("Use \\n for a new line inside a value.");
            return sb.ToString();
        }

        private static string DefaultEnglishFile()
        {
            // The file holds only comment lines, so loading English gives an empty map and T takes
            // its fast path.
            return "# Optional English overrides (English=English)" + Environment.NewLine +
                   "# Keep this file so all keys are documented." + Environment.NewLine;
        }

        private static string DefaultGermanFile()
        {
            // Seed translations. Each key must match the English string passed to T character for
            // character, including punctuation such as "Search:" and "Save As...", or the lookup
            // misses.
            var sb = new StringBuilder();
            sb.AppendLine("# German translations");
            sb.AppendLine("# Format: English text=German text");
            sb.AppendLine();
            sb.AppendLine("File=Datei");
            sb.AppendLine("About=Info");
            sb.AppendLine("Pricing=Preise");
            sb.AppendLine("Support=Support");
            sb.AppendLine("Export=Exportieren");
            sb.AppendLine("Live Chat=Live-Chat");
            sb.AppendLine("About Us=Über uns");
            sb.AppendLine("Help=Hilfe");
            sb.AppendLine("Exit=Beenden");
            sb.AppendLine("View Log=Protokoll anzeigen");
            sb.AppendLine("Close=Schließen");
            sb.AppendLine("Add Mailbox=Postfach hinzufügen");
            sb.AppendLine("Export Now=Jetzt exportieren");
            sb.AppendLine("Options=Optionen");
            sb.AppendLine("Layout=Layout");
            sb.AppendLine("Select all=Alle auswählen");
            sb.AppendLine("Select none=Auswahl aufheben");
            sb.AppendLine("Expand all=Alle erweitern");
            sb.AppendLine("Collapse all=Alle reduzieren");
            sb.AppendLine("Vertical (Right)=Vertikal (rechts)");
            sb.AppendLine("Horizontal (Bottom)=Horizontal (unten)");
            sb.AppendLine("Mailbox=Postfach");
            sb.AppendLine("Convert=Konvertieren");
            sb.AppendLine("View=Ansicht");
            sb.AppendLine("Search:=Suche:");
            sb.AppendLine("Search in:=Suchen in:");
            sb.AppendLine("Filter:=Filter:");
            sb.AppendLine("Overview=Übersicht");
            sb.AppendLine("Plain text view=Nur Textansicht");
            sb.AppendLine("Headers=Kopfzeilen");
            sb.AppendLine("Attachments=Anhänge");
            sb.AppendLine("Properties=Eigenschaften");
            sb.AppendLine("Analysis=Analyse");
            sb.AppendLine("Text=Text");
            sb.AppendLine("Open=Öffnen");
            sb.AppendLine("Save As...=Speichern unter...");
            sb.AppendLine("Ready=Bereit");
            sb.AppendLine("selected=ausgewählt");
            sb.AppendLine("Select MBox File=MBOX-Datei auswählen");
            sb.AppendLine("Browse MBox Files=MBOX-Dateien durchsuchen");
            sb.AppendLine("Browse=Durchsuchen");
            sb.AppendLine("Continue=Weiter");
            sb.AppendLine("Add More File=Weitere Datei hinzufügen");
            sb.AppendLine("Folder Mode=Ordnermodus");
            sb.AppendLine("File Mode=Dateimodus");
            sb.AppendLine("Load Thunderbird Default Location=Thunderbird-Standardordner laden");
            sb.AppendLine("Export Options=Exportoptionen");
            sb.AppendLine("Convert Now=Jetzt konvertieren");
            sb.AppendLine("Adv. Settings...=Erw. Einstellungen...");
            sb.AppendLine("Advanced Settings=Erweiterte Einstellungen");
            sb.AppendLine("Select Output Location=Ausgabeort auswählen");
            sb.AppendLine("OK=OK");
            sb.AppendLine("Cancel=Abbrechen");
            sb.AppendLine("Yes=Ja");
            sb.AppendLine("No=Nein");
            sb.AppendLine("Confirmation=Bestätigung");
            sb.AppendLine("Are you sure you want to close the application?=Möchten Sie die Anwendung wirklich schließen?");
            sb.AppendLine("Language=Sprache");
            sb.AppendLine("Language changed. Some windows update after you reopen them.=Sprache geändert. Einige Fenster aktualisieren sich nach dem erneuten Öffnen.");
            sb.AppendLine("Bellano MBOX to PST Converter – Paid Version 11.0=Bellano MBOX to PST Converter – Kaufversion 11.0");
            sb.AppendLine("Log Viewer=Protokollanzeige");
            sb.AppendLine("Refresh=Aktualisieren");
            sb.AppendLine("Clear Logs=Protokolle löschen");
            sb.AppendLine("Copy=Kopieren");
            sb.AppendLine("Open Folder=Ordner öffnen");
            sb.AppendLine("Only Errors=Nur Fehler");
            sb.AppendLine("Session=Sitzung");
            sb.AppendLine("Level=Stufe");
            sb.AppendLine("Type=Typ");
            sb.AppendLine("Search=Suche");
            sb.AppendLine("Version: 11.0=Version: 11.0");
            sb.AppendLine("MBOX to PST Converter=MBOX zu PST Konverter");
            sb.AppendLine("Support: support@helpdesk.example=Support: support@helpdesk.example");
            sb.AppendLine("Give Valuable Feedback=Wertvolles Feedback geben");
            sb.AppendLine("Buy Now=Jetzt kaufen");
            sb.AppendLine("Feedback=Feedback");
            sb.AppendLine("Confirm Exit=Beenden bestätigen");
            sb.AppendLine("Bellano MBOX Converter=Bellano MBOX Converter");
            sb.AppendLine("loading..please wait..=laden..bitte warten..");
            sb.AppendLine("Attachment Name=Anhangname");
            sb.AppendLine("Size (KB)=Größe (KB)");
            sb.AppendLine("From=Von");
            sb.AppendLine("Subject=Betreff");
            sb.AppendLine("To=An");
            sb.AppendLine("General Options=Allgemeine Optionen");
            sb.AppendLine("Maintain Folder Structure=Ordnerstruktur beibehalten");
            sb.AppendLine("Remove Duplicates=Duplikate entfernen");
            sb.AppendLine("Skip Suspicious Risk=Verdächtige Nachrichten überspringen");
            sb.AppendLine("Repair Broken MBOX Before Export=Beschädigte MBOX vor dem Export reparieren");
            sb.AppendLine("Repair Mode=Reparaturmodus");
            sb.AppendLine("PST Options=PST-Optionen");
            sb.AppendLine("Split PST=PST teilen");
            sb.AppendLine("PST Type=PST-Typ");
            sb.AppendLine("Naming Convention=Namenskonvention");
            sb.AppendLine("Date Range=Datumsbereich");
            sb.AppendLine("Enable Filter=Filter aktivieren");
            sb.AppendLine("MSG Options=MSG-Optionen");
            sb.AppendLine("Index Options=Indexoptionen");
            sb.AppendLine("Create Index CSV=Index-CSV erstellen");
            sb.AppendLine("HTML Options=HTML-Optionen");
            sb.AppendLine("Save Attachments Folder=Anhänge-Ordner speichern");
            sb.AppendLine("messages=Nachrichten");
            return sb.ToString();
        }
    }
}

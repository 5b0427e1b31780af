/*
 * Guesses a mailbox's format from its path. A directory that the Maildir reader accepts is a
 * Maildir root. For a file, the first 8 KiB is decoded as UTF-8 and scored for mbox From
 * separators and Thunderbird or Gmail headers. The extension and a control-byte ratio decide the
 * rest. Any error yields Unknown.
 */
using System;
using System.IO;
namespace MBoxToPstConverter { internal static class MailboxDetector {
private const int ProbeBytes = 8 * 1024;
public static MailboxKind Detect(string path) {
if (string.IsNullOrWhiteSpace(path)) return MailboxKind.Unknown;
// Score: two or more From lines +3, X-Mozilla-Status +3, X-Gmail-Labels +2, Content-Length +2. A
// .mbx file with no From line and more than 12% control bytes is returned as ProprietaryMbx before
// the score is used.
try { if (Directory.Exists(path) && MaildirMailboxReader.IsMaildirRoot(path)) return MailboxKind.MaildirRoot; if (!File.Exists(path)) return MailboxKind.Unknown; string ext=(Path.GetExtension(path)??string.Empty).ToLowerInvariant(); byte[] probe=ReadProbe(path); string text=ProbeToString(probe); int thunderbirdScore=0; int fromSeparators=CountFromSeparators(text); if (fromSeparators>=2) thunderbirdScore+=3; bool hasMoz=text.IndexOf("X-Mozilla-Status:",StringComparison.OrdinalIgnoreCase)>=0 || text.IndexOf("X-Mozilla-Status2:",StringComparison.OrdinalIgnoreCase)>=0; if (hasMoz) thunderbirdScore+=3; bool hasGmailLabels=text.IndexOf("X-Gmail-Labels:",StringComparison.OrdinalIgnoreCase)>=0; if (hasGmailLabels) thunderbirdScore+=2; bool hasContentLength=text.IndexOf("Content-Length:",StringComparison.OrdinalIgnoreCase)>=0; if (hasContentLength) thunderbirdScore+=2; if (ext==".mbx" && probe.Length>0) { bool mboxLike=LooksLikeMboxFromSeparator(text); if (!mboxLike && IsProbablyNonTextHeavy(probe)) return MailboxKind.ProprietaryMbx; }
// Mozilla headers need at least 2 more points; for example, two From lines plus X-Mozilla-Status
// score 6.
if (hasMoz && thunderbirdScore>=5) return MailboxKind.ThunderbirdLike;
if (thunderbirdScore>=3) return MailboxKind.DefaultMbox;
// A low score still counts as mbox by extension, then by a single From line.
if (ext==".mbox" || ext==".mbx") return MailboxKind.DefaultMbox;
if (LooksLikeMboxFromSeparator(text)) return MailboxKind.DefaultMbox;
return MailboxKind.Unknown; } catch { return MailboxKind.Unknown; } }
/// <summary>
/// Same separator test as the fallback in Detect, but over the first 256 KiB.
/// </summary>
public static bool LooksLikeMboxFromFile(string path) { try { if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false; using (FileStream fs=new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite|FileShare.Delete)) { int size=(int)Math.Min(256*1024L,fs.Length); if (size<=0) return false; byte[] buffer=new byte[size]; int read=fs.Read(buffer,0,size); if (read<=0) return false; string text=System.Text.Encoding.UTF8.GetString(buffer,0,read); if (text.StartsWith("From ",StringComparison.Ordinal)) return true; if (text.IndexOf("\nFrom ",StringComparison.Ordinal)>=0) return true; if (text.IndexOf("\r\nFrom ",StringComparison.Ordinal)>=0) return true; return false; } } catch { } return false; }
private static byte[] ReadProbe(string path) { using (FileStream fs=new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite|FileShare.Delete)) { int probeSize=(int)Math.Min(ProbeBytes,fs.Length); if (probeSize<=0) return new byte[0]; byte[] probe=new byte[probeSize]; int read=fs.Read(probe,0,probeSize); if (read<probe.Length) Array.Resize(ref probe,read); return probe; } }
private static string ProbeToString(byte[] probe) { if (probe==null || probe.Length==0) return string.Empty; try { return System.Text.Encoding.UTF8.GetString(probe); } catch { return string.Empty; } }
private static bool LooksLikeMboxFromSeparator(string text) { if (string.IsNullOrEmpty(text)) return false; if (text.StartsWith("From ",StringComparison.Ordinal)) return true; if (text.IndexOf("\nFrom ",StringComparison.Ordinal)>=0) return true; if (text.IndexOf("\r\nFrom ",StringComparison.Ordinal)>=0) return true; return false; }
/// <summary>
/// Bytes below 32, other than tab through carriage return, count as non-text. With 1,100 such bytes
/// out of 8,192, 110000/8192 rounds down to 13, which is above 12, so the result is true; 1,000
/// gives 12 and false. Probes of 64 bytes or fewer never qualify.
/// </summary>
private static bool IsProbablyNonTextHeavy(byte[] probe) { int nonText=0; for (int i=0;i<probe.Length;i++) { byte b=probe[i]; bool printable=(b>=32); bool whitespace=(b>=9 && b<=13); if (!printable && !whitespace) nonText++; } return probe.Length>64 && ((nonText*100)/probe.Length)>12; }
/// <summary>
/// A match at the start and each \nFrom, which also covers \r\nFrom, add one each; the search
/// resumes six characters past the newline.
/// </summary>
private static int CountFromSeparators(string text) { if (string.IsNullOrEmpty(text)) return 0; int count=0; if (text.StartsWith("From ",StringComparison.Ordinal)) count++; int pos=0; while (true) { int idx=text.IndexOf("\nFrom ",pos,StringComparison.Ordinal); if (idx<0) break; count++; pos=idx+6; } return count; } } }

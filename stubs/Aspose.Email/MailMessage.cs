// Stand-in for Aspose.Email's MailMessage (the paid library is not served here): loads and saves
// one message through MimeKit, with only the members the converter calls.
using System.Collections.Specialized;
using System.IO;
using MimeKit;

namespace Aspose.Email
{
    public class MailMessage
    {
        private readonly MimeMessage _message;

        internal MailMessage(MimeMessage message)
        {
            _message = message;
        }

        public string Subject
        {
            get { return _message.Subject ?? string.Empty; }
        }

        public string From
        {
            get { return _message.From.ToString(); }
        }

        /// <summary>
        /// The plain text part decoded in its charset; an HTML-only message gives its HTML.
        /// </summary>
        public string Body
        {
            get { return _message.TextBody ?? _message.HtmlBody ?? string.Empty; }
        }

        /// <summary>
        /// All top-level headers; MimeKit keeps the Content-* ones on the body part.
        /// </summary>
        public NameValueCollection Headers
        {
            get
            {
                NameValueCollection headers = new NameValueCollection();
                foreach (Header header in _message.Headers) headers.Add(header.Field, header.Value);
                if (_message.Body != null)
                {
                    foreach (Header header in _message.Body.Headers) headers.Add(header.Field, header.Value);
                }
                return headers;
            }
        }

        public static MailMessage Load(Stream stream, LoadOptions options)
        {
            return new MailMessage(MimeMessage.Load(ParserOptionsFor(options), stream));
        }

        public static MailMessage Load(string path, LoadOptions options)
        {
            return new MailMessage(MimeMessage.Load(ParserOptionsFor(options), path));
        }

        public void Save(string path, SaveOptions options)
        {
            _message.WriteTo(path);
        }

        /// <summary>
        /// The preferred encoding is what MimeKit falls back on for 8-bit text that declares no
        /// charset of its own.
        /// </summary>
        private static ParserOptions ParserOptionsFor(LoadOptions options)
        {
            ParserOptions parserOptions = ParserOptions.Default.Clone();
            EmlLoadOptions eml = options as EmlLoadOptions;
            if (eml != null && eml.PrefferedTextEncoding != null) parserOptions.CharsetEncoding = eml.PrefferedTextEncoding;
            return parserOptions;
        }
    }
}

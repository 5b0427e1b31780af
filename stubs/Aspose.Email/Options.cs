// Stand-in for Aspose.Email's load and save options (the paid library is not served here): only
// the members the converter calls.
using System.Text;

namespace Aspose.Email
{
    public class LoadOptions
    {
    }

    public class EmlLoadOptions : LoadOptions
    {
        /// <summary>Spelled as the library spells it.</summary>
        public Encoding PrefferedTextEncoding { get; set; }
    }

    public enum MailMessageSaveType
    {
        EmlFormat
    }

    public class SaveOptions
    {
    }

    public class EmlSaveOptions : SaveOptions
    {
        public EmlSaveOptions(MailMessageSaveType saveType)
        {
        }
    }
}

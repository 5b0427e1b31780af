/*
 * Mailbox formats the detector reports; the read pipeline branches only on ProprietaryMbx.
 */
namespace MBoxToPstConverter
{
    internal enum MailboxKind
    {
        DefaultMbox,
        ThunderbirdLike,
        MaildirRoot,
        ProprietaryMbx,
        Unknown
    }
}

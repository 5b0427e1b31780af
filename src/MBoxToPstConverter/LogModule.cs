/*
 * Tags each log entry with the subsystem that wrote it; the read pipeline logs under Reader.
 */
namespace MBoxToPstConverter
{
    public enum LogModule
    {
        UI,
        Config,
        Reader,
        Parser,
        Attachment,
        Analyzer,
        Filter,
        Converter,
        PSTWriter,
        EMLWriter,
        EMLXWriter,
        MSGWriter,
        MBOXWriter,
        IO,
        Performance,
        Runtime,
        License,
        Update
    }
}

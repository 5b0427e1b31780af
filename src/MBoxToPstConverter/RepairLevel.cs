/*
 * Sets how much RepairEmail does: None changes nothing, Basic fixes structure and headers, Deep
 * fixes encodings too.
 */
namespace MBoxToPstConverter
{
    public enum RepairLevel
    {
        None = 0,
        Basic,
        Deep
    }
}

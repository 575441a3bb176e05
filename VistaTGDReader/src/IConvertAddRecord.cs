/*
 * Declares one method that takes a channel and an untyped record object.
 */
namespace VistaTGDReader
{
    public interface IConvertAddRecord
    {
        void ConvertAddRecord(TgdChannel channel, object record);
    }
}

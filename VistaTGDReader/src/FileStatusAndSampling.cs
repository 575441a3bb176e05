/*
 * Enumerates file open states and the ways samples may be spaced.
 */
namespace VistaTGDReader
{
    public enum FileStatus
    {
        NotFound,
        FileFound,
        FileOpened,
        BadFormat
    }

    public enum Sampling { TimeBased, Feet, Metres4, Metres5, Unknown }


}

/*
 * Declares framework-version categories and log verbosity levels, ordered from Debug at -1 up to
 * Fatal at 3.
 */
namespace Britetec.Utilities
{
    public enum FrameworkVersion
    {
        FourFiveTwoOrLater,
        FourFiveOneOrLater,
        FourFiveOrLater,
        NotFourFive,
        Unknown
    }

    public enum Verbosity
    {
        Debug=-1,
        Info = 0,
        Warn = 1,
        Error = 2,
        Fatal = 3
    }
}

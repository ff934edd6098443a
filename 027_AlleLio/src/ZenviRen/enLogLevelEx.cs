/*
 * Log levels numbered from 0 for TraceIn up to 6 for User.
 */
namespace ZenviRen
{
    public enum enLogLevelEx : int
    {
        TraceIn = 0,
        TraceOut = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        User = 6,
    };
}

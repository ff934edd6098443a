namespace AlleLio
{
    /// <summary>
    /// COM logging interface implemented by CPTLogEx.
    /// </summary>
    public interface IPTLogEx
    {
        int LogMessageEx(global::ZenviRen.enLogLevelEx eLogLevel, string sIdentity, string sSubIdentity, string sMessage);
    }
}

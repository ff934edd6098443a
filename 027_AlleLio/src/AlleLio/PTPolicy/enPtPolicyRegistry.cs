/*
 * Declares a public enum with two members: eUseDefault is 0 and eUseBoth is 1.
 */
using Microsoft.Win32;

namespace AlleLio.PTPolicy
{
    public enum enPtPolicyRegistry
    {
        eUseDefault,
        eUseBoth,
    }
}

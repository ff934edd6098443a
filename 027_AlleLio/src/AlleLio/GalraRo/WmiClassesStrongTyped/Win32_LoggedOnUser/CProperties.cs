/*
 * Holds the two property names of the Win32_LoggedOnUser WMI class, Antecedent and Dependent, as
 * shared strings.
 */
using System.Runtime.InteropServices;
using System.Management;

namespace AlleLio.GalraRo.WmiClassesStrongTyped.Win32_LoggedOnUser
{
    [ComVisible(false)]
    public static class CProperties
    {
        public static string Antecedent = "Antecedent";
        public static string Dependent = "Dependent";
    }
}

/*
 * Holds a fixed set of program and library file names and exposes them as two lowercase lookup
 * tables: one holding every name declared here, and a smaller one holding three executable names.
 * Each property getter builds a new StringDictionary on every read. Callers therefore get a
 * separate table they can change without affecting later reads, and the table is rebuilt each
 * time. StringDictionary stores keys in lowercase, so a lookup such as ContainsKey("PTHost.EXE")
 * matches the "pthost.exe" entry whatever casing the caller uses.
 */
using System;
using System.Collections.Specialized;

namespace CalviRio
{
    /// <summary>
    /// Keeps this class out of COM type libraries even if the assembly itself is COM-visible, so
    /// only managed code can reach it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PTSignedFiles
    {
        /// <summary>
        /// Each constant is a bare file name with its extension and no directory. The getters
        /// lowercase these names with ToLowerInvariant, so the stored keys and values do not depend
        /// on the current culture. A name added here appears in neither table until a matching Add
        /// line is written in a getter.
        /// </summary>
        const string BiosDomain = "BIOSDomain.dll";
        const string HPjCard = "HPjCard.dll";
        const string hpqcom = "hpqcom.dll";
        const string hpqsmcs = "hpqsmcs.dll";
        const string hpqtpm = "hpqtpm.dll";
        const string HPSpareKey = "HPSpareKey.exe";
        const string HSTPBA = "HSTPBA.dll";
        const string HstVer = "HstVer.exe";
        const string Interop_HPJCARDLib = "Interop.HPJCARDLib.dll";
        const string Interop_HPQWMIEXLib = "Interop.HPQWMIEXLib.dll";
        const string Interop_HSTPBA = "Interop.HSTPBA.dll";
        const string Interop_PTFilter = "Interop.PTFilter.dll";
        const string Interop_PTHstServsLib = "Interop.PTHstServsLib.dll";
        const string Interop_PTPluginLib = "Interop.PTPluginLib.dll";
        const string Interop_PTSERVSLib = "Interop.PTSERVSLib.dll";
        const string Passcode = "Passcode.dll";
        const string PluginTemplate = "PluginTemplate.dll";
        const string PTAdmin = "PTAdmin.exe";
        const string PTANTester = "PTANTester.exe";
        const string PTANWiz = "PTANWiz.dll";
        const string PTANWizTester = "PTANWizTester.exe";
        const string PTBackup = "PTBackup.exe";
        const string PTBAR = "PTBAR.dll";
        const string PTChangeFilter = "PTChangeFilter.dll";
        const string PTChangeFilterGUI = "PTChangeFilterGUI.exe";
        const string PTChangeFilterService = "PTChangeFilterService.exe";
        const string GalraRo = "GalraRo.dll";
        const string PTDomain = "PTDomain.dll";
        const string PTFilter = "PTFilter.dll";
        const string PTHost = "PTHost.exe";
        const string ZenviRen = "ZenviRen.dll";
        const string PTHosttr = "PTHosttr.exe";
        const string PTHstServs = "PTHstServs.dll";
        const string PTInstall = "PTInstall.dll";
        const string PTKeyboardLayouts = "PTKeyboardLayouts.exe";
        const string PTLsaFltr = "PTLsaFltr.dll";
        const string PTRes = "PTRes.dll";
        const string PTServs = "PTServs.exe";
        const string PTStrings = "PTStrings.dll";
        const string PTStrings_resources = "PTStrings.resources.dll";
        const string PTStringsGen = "PTStringsGen.exe";
        const string PTTester = "PTTester.dll";
        const string PTDemo = "PTDemo.exe";

        public static StringDictionary PTHostExes
        {
            get
            {
                // Three-entry table, built again on every read of the property.
                StringDictionary dict = new StringDictionary();

                // Key and value are the same lowercase name, so looking up a file name returns
                // that same name.
                dict.Add(PTAdmin.ToLowerInvariant(), PTAdmin.ToLowerInvariant());
                dict.Add(PTHost.ToLowerInvariant(), PTHost.ToLowerInvariant());
                // Unlike the other two entries, this key maps to the lowercase PTHost name rather
                // than to itself, so looking up "pthosttr.exe" returns "pthost.exe". The
                // Executables table maps the same key to itself.
                dict.Add(PTHosttr.ToLowerInvariant(), PTHost.ToLowerInvariant());

                return dict;
            }
        }

        public static StringDictionary Executables
        {
            get
            {
                // Holds all 43 constants declared above, DLLs and executables alike, and every
                // entry maps a name to itself.
                StringDictionary dict = new StringDictionary();

                // StringDictionary.Add throws ArgumentException on a duplicate key, so each name
                // may be added only once. Keys are lowercased, so two constants that differ only
                // in letter case would also collide and throw when this getter runs.
                dict.Add(BiosDomain.ToLowerInvariant(), BiosDomain.ToLowerInvariant());
                dict.Add(HPjCard.ToLowerInvariant(), HPjCard.ToLowerInvariant());
                dict.Add(hpqcom.ToLowerInvariant(), hpqcom.ToLowerInvariant());
                dict.Add(hpqsmcs.ToLowerInvariant(), hpqsmcs.ToLowerInvariant());
                dict.Add(hpqtpm.ToLowerInvariant(), hpqtpm.ToLowerInvariant());
                dict.Add(HPSpareKey.ToLowerInvariant(), HPSpareKey.ToLowerInvariant());
                dict.Add(HSTPBA.ToLowerInvariant(), HSTPBA.ToLowerInvariant());
                dict.Add(HstVer.ToLowerInvariant(), HstVer.ToLowerInvariant());
                dict.Add(Interop_HPJCARDLib.ToLowerInvariant(), Interop_HPJCARDLib.ToLowerInvariant());
                dict.Add(Interop_HPQWMIEXLib.ToLowerInvariant(), Interop_HPQWMIEXLib.ToLowerInvariant());
                dict.Add(Interop_HSTPBA.ToLowerInvariant(), Interop_HSTPBA.ToLowerInvariant());
                dict.Add(Interop_PTFilter.ToLowerInvariant(), Interop_PTFilter.ToLowerInvariant());
                dict.Add(Interop_PTHstServsLib.ToLowerInvariant(), Interop_PTHstServsLib.ToLowerInvariant());
                dict.Add(Interop_PTPluginLib.ToLowerInvariant(), Interop_PTPluginLib.ToLowerInvariant());
                dict.Add(Interop_PTSERVSLib.ToLowerInvariant(), Interop_PTSERVSLib.ToLowerInvariant());
                dict.Add(Passcode.ToLowerInvariant(), Passcode.ToLowerInvariant());
                dict.Add(PluginTemplate.ToLowerInvariant(), PluginTemplate.ToLowerInvariant());
                dict.Add(PTAdmin.ToLowerInvariant(), PTAdmin.ToLowerInvariant());
                dict.Add(PTANTester.ToLowerInvariant(), PTANTester.ToLowerInvariant());
                dict.Add(PTANWiz.ToLowerInvariant(), PTANWiz.ToLowerInvariant());
                dict.Add(PTANWizTester.ToLowerInvariant(), PTANWizTester.ToLowerInvariant());
                dict.Add(PTBackup.ToLowerInvariant(), PTBackup.ToLowerInvariant());
                dict.Add(PTBAR.ToLowerInvariant(), PTBAR.ToLowerInvariant());
                dict.Add(PTChangeFilter.ToLowerInvariant(), PTChangeFilter.ToLowerInvariant());
                dict.Add(PTChangeFilterGUI.ToLowerInvariant(), PTChangeFilterGUI.ToLowerInvariant());
                dict.Add(PTChangeFilterService.ToLowerInvariant(), PTChangeFilterService.ToLowerInvariant());
                dict.Add(GalraRo.ToLowerInvariant(), GalraRo.ToLowerInvariant());
                dict.Add(PTDomain.ToLowerInvariant(), PTDomain.ToLowerInvariant());
                dict.Add(PTFilter.ToLowerInvariant(), PTFilter.ToLowerInvariant());
                dict.Add(PTHost.ToLowerInvariant(), PTHost.ToLowerInvariant());
                dict.Add(ZenviRen.ToLowerInvariant(), ZenviRen.ToLowerInvariant());
                dict.Add(PTHosttr.ToLowerInvariant(), PTHosttr.ToLowerInvariant());
                dict.Add(PTHstServs.ToLowerInvariant(), PTHstServs.ToLowerInvariant());
                dict.Add(PTInstall.ToLowerInvariant(), PTInstall.ToLowerInvariant());
                dict.Add(PTKeyboardLayouts.ToLowerInvariant(), PTKeyboardLayouts.ToLowerInvariant());
                dict.Add(PTLsaFltr.ToLowerInvariant(), PTLsaFltr.ToLowerInvariant());
                dict.Add(PTRes.ToLowerInvariant(), PTRes.ToLowerInvariant());
                dict.Add(PTServs.ToLowerInvariant(), PTServs.ToLowerInvariant());
                dict.Add(PTStrings.ToLowerInvariant(), PTStrings.ToLowerInvariant());
                dict.Add(PTStrings_resources.ToLowerInvariant(), PTStrings_resources.ToLowerInvariant());
                dict.Add(PTStringsGen.ToLowerInvariant(), PTStringsGen.ToLowerInvariant());
                dict.Add(PTTester.ToLowerInvariant(), PTTester.ToLowerInvariant());
                // The last entry; the list above follows the order of the constant declarations,
                // so a new constant is easiest to check for when its Add line goes in the matching
                // position.
                dict.Add(PTDemo.ToLowerInvariant(), PTDemo.ToLowerInvariant());

                // A caller that changes the returned table changes only its own copy; the next
                // read rebuilds all 43 entries from the constants.
                return dict;
            }
        }
    }
}

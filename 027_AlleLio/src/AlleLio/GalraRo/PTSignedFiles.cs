using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    [ComVisible(false)]
    public static class PTSignedFiles
    {
        #region Constants
        /// <summary>
        /// The bios domain.
        /// </summary>
        private const string BiosDomain = "BIOSDomain.dll";

        /// <summary>
        /// The jcard library
        /// </summary>
        private const string HPjCard = "HPjCard.dll";

        /// <summary>
        /// The hpqcom.
        /// </summary>
        private const string hpqcom = "hpqcom.dll";

        /// <summary>
        /// The hpqsmcs.
        /// </summary>
        private const string hpqsmcs = "hpqsmcs.dll";

        /// <summary>
        /// The hpqtpm.
        /// </summary>
        private const string hpqtpm = "hpqtpm.dll";

        /// <summary>
        /// The hp spare key.
        /// </summary>
        private const string HPSpareKey = "HPSpareKey.exe";

        /// <summary>
        /// The hstpba.
        /// </summary>
        private const string HSTPBA = "HSTPBA.dll";

        /// <summary>
        /// The hst ver.
        /// </summary>
        private const string HstVer = "HstVer.exe";

        /// <summary>
        /// The interop_ HPJCARD lib.
        /// </summary>
        private const string Interop_HPJCARDLib = "Interop.HPJCARDLib.dll";

        /// <summary>
        /// The interop_ HPQWMIEX lib.
        /// </summary>
        private const string Interop_HPQWMIEXLib = "Interop.HPQWMIEXLib.dll";

        /// <summary>
        /// The interop_ HSTPBA.
        /// </summary>
        private const string Interop_HSTPBA = "Interop.HSTPBA.dll";

        /// <summary>
        /// The interop_ PT filter.
        /// </summary>
        private const string Interop_PTFilter = "Interop.PTFilter.dll";

        /// <summary>
        /// The interop_ PT hst servs lib.
        /// </summary>
        private const string Interop_PTHstServsLib = "Interop.PTHstServsLib.dll";

        /// <summary>
        /// The interop_ PT plugin lib.
        /// </summary>
        private const string Interop_PTPluginLib = "Interop.PTPluginLib.dll";

        /// <summary>
        /// The interop_ PTSERVS lib.
        /// </summary>
        private const string Interop_PTSERVSLib = "Interop.PTSERVSLib.dll";

        /// <summary>
        /// The passcode.
        /// </summary>
        private const string Passcode = "Passcode.dll";

        /// <summary>
        /// The plugin template.
        /// </summary>
        private const string PluginTemplate = "PluginTemplate.dll";

        /// <summary>
        /// The PT admin.
        /// </summary>
        private const string PTAdmin = "PTAdmin.exe";

        /// <summary>
        /// The PT ant tester.
        /// </summary>
        private const string PTANTester = "PTANTester.exe";

        /// <summary>
        /// The PT an wiz.
        /// </summary>
        private const string PTANWiz = "PTANWiz.dll";

        /// <summary>
        /// The PT an wiz tester.
        /// </summary>
        private const string PTANWizTester = "PTANWizTester.exe";

        /// <summary>
        /// The PT backup.
        /// </summary>
        private const string PTBackup = "PTBackup.exe";

        /// <summary>
        /// The PTBAR.
        /// </summary>
        private const string PTBAR = "PTBAR.dll";

        /// <summary>
        /// The PT change filter.
        /// </summary>
        private const string PTChangeFilter = "PTChangeFilter.dll";

        /// <summary>
        /// The PT change filter GUI.
        /// </summary>
        private const string PTChangeFilterGUI = "PTChangeFilterGUI.exe";

        /// <summary>
        /// The PT change filter service.
        /// </summary>
        private const string PTChangeFilterService = "PTChangeFilterService.exe";

        /// <summary>
        /// The PT common.
        /// </summary>
        private const string GalraRo = "GalraRo.dll";

        /// <summary>
        /// The PT domain.
        /// </summary>
        private const string PTDomain = "PTDomain.dll";

        /// <summary>
        /// The PT filter.
        /// </summary>
        private const string PTFilter = "PTFilter.dll";

        /// <summary>
        /// The PT host.
        /// </summary>
        private const string PTHost = "PTHost.exe";

        /// <summary>
        /// The PT host services.
        /// </summary>
        private const string ZenviRen = "ZenviRen.dll";

        /// <summary>
        /// The PT host trace.
        /// </summary>
        private const string PTHosttr = "PTHosttr.exe";

        /// <summary>
        /// The PT hst servs.
        /// </summary>
        private const string PTHstServs = "PTHstServs.dll";

        /// <summary>
        /// The PT install.
        /// </summary>
        private const string PTInstall = "PTInstall.dll";

        /// <summary>
        /// The PT keyboard layouts.
        /// </summary>
        private const string PTKeyboardLayouts = "PTKeyboardLayouts.exe";

        /// <summary>
        /// The PT Lsa filter.
        /// </summary>
        private const string PTLsaFltr = "PTLsaFltr.dll";

        /// <summary>
        /// The PT res.
        /// </summary>
        private const string PTRes = "PTRes.dll";

        /// <summary>
        /// The PTSERVS.
        /// </summary>
        private const string PTServs = "PTServs.exe";

        /// <summary>
        /// The PT strings.
        /// </summary>
        private const string PTStrings = "PTStrings.dll";

        /// <summary>
        /// The PT strings_resources.
        /// </summary>
        private const string PTStrings_resources = "PTStrings.resources.dll";

        /// <summary>
        /// The PT strings gen.
        /// </summary>
        private const string PTStringsGen = "PTStringsGen.exe";

        /// <summary>
        /// The PT tester.
        /// </summary>
        private const string PTTester = "PTTester.dll";

        /// <summary>
        /// The PT demo.
        /// </summary>
        private const string PTDemo = "PTDemo.exe";
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets PTHostExes.
        /// </summary>
        public static StringDictionary PTHostExes
        {
            // Each read builds a new dictionary, so a caller that adds or removes entries changes
            // only its own copy and never the list other callers see.
            get
            {
                // StringDictionary lowercases keys itself, so lookups are case-insensitive
                // whatever the caller passes. The explicit ToLowerInvariant calls matter for the
                // values, which are stored exactly as given.
                StringDictionary result = new StringDictionary();
                // Add throws ArgumentException on a key already present. Every name added here
                // must differ from the others once lowercased.
                result.Add(PTAdmin.ToLowerInvariant(), PTAdmin.ToLowerInvariant());
                result.Add(PTHost.ToLowerInvariant(), PTHost.ToLowerInvariant());
                // Looking up "pthosttr.exe" returns "pthost.exe", not its own name, so callers
                // reading the value get the same program name for both entries. Every other entry
                // in this class maps a name to itself.
                result.Add(PTHosttr.ToLowerInvariant(), PTHost.ToLowerInvariant());
                return result;
            }
        }

        /// <summary>
        /// Gets the Executables.
        /// </summary>
        public static StringDictionary Executables
        {
            // Each read allocates and fills about forty entries. A caller that checks many modules
            // in a loop may want to read this once and keep the result.
            get
            {
                // Keys and values are the same lowercased file name, so a match on the key
                // confirms the name is listed and the value gives it in a fixed casing for
                // comparison or display.
                StringDictionary result = new StringDictionary();
                // The list holds bare file names with extensions and no paths. A caller must strip
                // the directory from a module path before the lookup, or nothing will match.
                result.Add(BiosDomain.ToLowerInvariant(), BiosDomain.ToLowerInvariant());
                result.Add(HPjCard.ToLowerInvariant(), HPjCard.ToLowerInvariant());
                result.Add(hpqcom.ToLowerInvariant(), hpqcom.ToLowerInvariant());
                result.Add(hpqsmcs.ToLowerInvariant(), hpqsmcs.ToLowerInvariant());
                result.Add(hpqtpm.ToLowerInvariant(), hpqtpm.ToLowerInvariant());
                result.Add(HPSpareKey.ToLowerInvariant(), HPSpareKey.ToLowerInvariant());
                result.Add(HSTPBA.ToLowerInvariant(), HSTPBA.ToLowerInvariant());
                result.Add(HstVer.ToLowerInvariant(), HstVer.ToLowerInvariant());
                result.Add(Interop_HPJCARDLib.ToLowerInvariant(), Interop_HPJCARDLib.ToLowerInvariant());
                result.Add(Interop_HPQWMIEXLib.ToLowerInvariant(), Interop_HPQWMIEXLib.ToLowerInvariant());
                result.Add(Interop_HSTPBA.ToLowerInvariant(), Interop_HSTPBA.ToLowerInvariant());
                result.Add(Interop_PTFilter.ToLowerInvariant(), Interop_PTFilter.ToLowerInvariant());
                result.Add(Interop_PTHstServsLib.ToLowerInvariant(), Interop_PTHstServsLib.ToLowerInvariant());
                result.Add(Interop_PTPluginLib.ToLowerInvariant(), Interop_PTPluginLib.ToLowerInvariant());
                result.Add(Interop_PTSERVSLib.ToLowerInvariant(), Interop_PTSERVSLib.ToLowerInvariant());
                result.Add(Passcode.ToLowerInvariant(), Passcode.ToLowerInvariant());
                result.Add(PluginTemplate.ToLowerInvariant(), PluginTemplate.ToLowerInvariant());
                // The host programs listed in PTHostExes appear here as well, so any module
                // accepted as a host is also accepted as a signed suite file.
                result.Add(PTAdmin.ToLowerInvariant(), PTAdmin.ToLowerInvariant());
                result.Add(PTANTester.ToLowerInvariant(), PTANTester.ToLowerInvariant());
                result.Add(PTANWiz.ToLowerInvariant(), PTANWiz.ToLowerInvariant());
                result.Add(PTANWizTester.ToLowerInvariant(), PTANWizTester.ToLowerInvariant());
                result.Add(PTBackup.ToLowerInvariant(), PTBackup.ToLowerInvariant());
                result.Add(PTBAR.ToLowerInvariant(), PTBAR.ToLowerInvariant());
                result.Add(PTChangeFilter.ToLowerInvariant(), PTChangeFilter.ToLowerInvariant());
                result.Add(PTChangeFilterGUI.ToLowerInvariant(), PTChangeFilterGUI.ToLowerInvariant());
                result.Add(PTChangeFilterService.ToLowerInvariant(), PTChangeFilterService.ToLowerInvariant());
                // The class name prefix is needed because this constant has the same name as the
                // enclosing namespace segment GalraRo. It keeps the reference resolving to the
                // string constant.
                result.Add(PTSignedFiles.GalraRo.ToLowerInvariant(), PTSignedFiles.GalraRo.ToLowerInvariant());

                result.Add(PTDomain.ToLowerInvariant(), PTDomain.ToLowerInvariant());
                result.Add(PTFilter.ToLowerInvariant(), PTFilter.ToLowerInvariant());
                result.Add(PTHost.ToLowerInvariant(), PTHost.ToLowerInvariant());
                // Qualified for the same reason as GalraRo above, so the name resolves to the
                // string constant.
                result.Add(
                    PTSignedFiles.ZenviRen.ToLowerInvariant(), PTSignedFiles.ZenviRen.ToLowerInvariant());
                result.Add(PTHosttr.ToLowerInvariant(), PTHosttr.ToLowerInvariant());
                result.Add(PTHstServs.ToLowerInvariant(), PTHstServs.ToLowerInvariant());
                result.Add(PTInstall.ToLowerInvariant(), PTInstall.ToLowerInvariant());
                result.Add(PTKeyboardLayouts.ToLowerInvariant(), PTKeyboardLayouts.ToLowerInvariant());
                result.Add(PTLsaFltr.ToLowerInvariant(), PTLsaFltr.ToLowerInvariant());
                result.Add(PTRes.ToLowerInvariant(), PTRes.ToLowerInvariant());
                result.Add(PTServs.ToLowerInvariant(), PTServs.ToLowerInvariant());
                result.Add(PTStrings.ToLowerInvariant(), PTStrings.ToLowerInvariant());
                // The satellite resources name contains two dots. Any caller that trims extensions
                // must drop only the last one to match this key.
                result.Add(PTStrings_resources.ToLowerInvariant(), PTStrings_resources.ToLowerInvariant());
                result.Add(PTStringsGen.ToLowerInvariant(), PTStringsGen.ToLowerInvariant());
                result.Add(PTTester.ToLowerInvariant(), PTTester.ToLowerInvariant());
                // Adding a file here requires a matching private constant above and a name that is
                // unique after lowercasing. A repeated name makes every read of this property
                // throw.
                result.Add(PTDemo.ToLowerInvariant(), PTDemo.ToLowerInvariant());
                return result;
            }
        }
        #endregion
    }
}

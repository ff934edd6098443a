using System;
using System.Collections.Generic;
using System.Xml;
using AlleLio.GalraRo.Xml;
using AlleLio.PTPolicy;
using CalviRio.Properties;
using Microsoft.Win32;

namespace CalviRio
{
    /// <summary>
    /// Writes the pre-boot keyboard maps to the registry and removes them. The layouts are the
    /// ones named by the global policy LoadTheseKeyboardLayouts (KLIDs separated by commas,
    /// semicolons or spaces), or every supported layout when the policy names none. Each layout's
    /// map is the embedded resource HP_KeyboardLayouts_KLID; it lands in
    /// HKLM\KeyboardMapsKey\KLID: "Text" holds its name and each character is one DWORD value
    /// named "SC_Shift" (scan code in hex, shift state) holding its Unicode value.
    /// </summary>
    internal class CLsaWatcherWorker
    {
        internal const string KeyboardMapsKey = @"SOFTWARE\IXVEVO\IXVEVO ProtectTools Security Manager\KeyboardLayouts";
        private const int MaxScanCode = 0x7F;
        private const int MaxShift = 1;

        private List<CHP_KeyboardLayouts> m_layouts = new List<CHP_KeyboardLayouts>();

        public void InitializeKeyboards()
        {
            m_layouts.Clear();
            List<string> ids = new List<string>(CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global).LoadTheseKeyboardLayouts
                .Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (ids.Count == 0)
            {
                CPTSupportedKeyboards supported = new CPTSupportedKeyboards();
                foreach (XmlNode name in supported.Document.SelectNodes("//" + supported.pt("KeyboardLayout/") + supported.pt("Name"), supported.NSMgr))
                {
                    ids.Add(name.InnerText);
                }
            }
            foreach (string id in ids)
            {
                string sLayout = Resources.ResourceManager.GetString("HP_KeyboardLayouts_" + id.ToUpperInvariant());
                if (sLayout != null)
                {
                    CHP_KeyboardLayouts layout = new CHP_KeyboardLayouts(sLayout);
                    if (layout.Validate())
                    {
                        m_layouts.Add(layout);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the maps in the registry with the initialized layouts. With bEmitCodePaddies
        /// every scan code and shift state that a layout leaves unmapped gets a 0 value, so the map
        /// is a full table.
        /// </summary>
        public void PushKeyboardsToRegistry(bool bEmitCodePaddies)
        {
            DeleteExistingKeyboards();
            using (RegistryKey maps = Registry.LocalMachine.CreateSubKey(KeyboardMapsKey))
            {
                foreach (CHP_KeyboardLayouts layout in m_layouts)
                {
                    foreach (XmlNode xnLayout in layout.Document.SelectNodes("//" + layout.LayoutXpath, layout.NSMgr))
                    {
                        using (RegistryKey key = maps.CreateSubKey(xnLayout.SelectSingleNode(layout.NameXpathFromLayout, layout.NSMgr).InnerText))
                        {
                            key.SetValue("Text", xnLayout.SelectSingleNode(layout.TextXpathFromLayout, layout.NSMgr).InnerText);
                            if (bEmitCodePaddies)
                            {
                                for (int sc = 1; sc <= MaxScanCode; sc++)
                                {
                                    for (int shift = 0; shift <= MaxShift; shift++)
                                    {
                                        key.SetValue(sc.ToString("X2") + "_" + shift, 0, RegistryValueKind.DWord);
                                    }
                                }
                            }
                            foreach (XmlNode xnChar in xnLayout.SelectNodes(layout.CharacterXpathFromLayout, layout.NSMgr))
                            {
                                XmlNode xnShift = xnChar.SelectSingleNode(layout.ShiftXpathFromCharacter, layout.NSMgr);
                                int sc = Convert.ToInt32(xnChar.SelectSingleNode(layout.ScanCodeValueXpathFromCharacter, layout.NSMgr).InnerText, 16);
                                int uv = Convert.ToInt32(xnChar.SelectSingleNode(layout.UnicodeValueXpathFromCharacter, layout.NSMgr).InnerText, 16);
                                key.SetValue(sc.ToString("X2") + "_" + (xnShift == null ? "0" : xnShift.InnerText), uv, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
            }
        }

        public static void DeleteExistingKeyboards()
        {
            Registry.LocalMachine.DeleteSubKeyTree(KeyboardMapsKey, false);
        }
    }
}

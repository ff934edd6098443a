using System.Windows.Forms;
using System.Xml;
using AlleLio.GalraRo.Xml;

namespace CalviRio
{
    /// <summary>
    /// The /ShowUI window: the supported keyboard layouts, as ZenviRen's CPTSupportedKeyboards
    /// gives them (name and text), read-only.
    /// </summary>
    public class CalviRio : Form
    {
        private ListBox lbKeyboards;

        public CalviRio()
        {
            lbKeyboards = new ListBox();
            lbKeyboards.Dock = DockStyle.Fill;
            CPTSupportedKeyboards supported = new CPTSupportedKeyboards();
            foreach (XmlNode layout in supported.Document.SelectNodes("//" + supported.pt("KeyboardLayout"), supported.NSMgr))
            {
                lbKeyboards.Items.Add(layout.SelectSingleNode(supported.pt("Name"), supported.NSMgr).InnerText + "  "
                    + layout.SelectSingleNode(supported.pt("Text"), supported.NSMgr).InnerText);
            }
            Controls.Add(lbKeyboards);
            Text = "CalviRio";
            ClientSize = new System.Drawing.Size(360, 420);
        }
    }
}

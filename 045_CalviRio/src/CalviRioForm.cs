using System.Windows.Forms;
using System.Xml;
using CalviRio.Properties;

namespace CalviRio
{
    /// <summary>
    /// The /ShowUI window: the keyboard layouts this helper knows (its PTSupportedKeyboardsData
    /// resource), read-only.
    /// </summary>
    public class CalviRio : Form
    {
        private ListBox lbKeyboards;

        public CalviRio()
        {
            lbKeyboards = new ListBox();
            lbKeyboards.Dock = DockStyle.Fill;
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(Resources.PTSupportedKeyboardsData);
            foreach (XmlNode xnLayout in xDoc.DocumentElement.ChildNodes)
            {
                lbKeyboards.Items.Add(xnLayout["Name"].InnerText + "  " + xnLayout["Text"].InnerText);
            }
            Controls.Add(lbKeyboards);
            Text = "CalviRio";
            ClientSize = new System.Drawing.Size(360, 420);
        }
    }
}

/*
 * Shows the input and, when given, output byte buffers of a BIOS security command in a debug
 * window, as a hex or decimal dump beside a character view. The constructors only store the
 * command type, buffers and return code. The Load handler and every radio button change call
 * UpdateAllFields, which clears and rebuilds each text box from those stored fields. Only the
 * four-argument constructor turns on the return code display and the success or failure caption on
 * the button, which closes the form by disposing it.
 */
using System;
using System.Windows.Forms;

namespace ZenviRen.GalraRo.NET.BIOS
{
    public partial class FormDebugBiosWmi : Form
    {
        /// <summary>
        /// Either buffer may be null, which leaves its dump, view and size boxes empty.
        /// </summary>
        byte[] m_abyDataIn;
        byte[] m_abyDataOut;
        int m_iCommandType;
        uint m_uiRetCode;
        /// <summary>
        /// Starts false to match rbHex being checked at design time, so the first display is hex.
        /// </summary>
        bool m_bDec = false;
        /// <summary>
        /// Only the four-argument constructor sets this, so the one-buffer form keeps the
        /// designer's button caption and an empty return code box.
        /// </summary>
        bool m_bUpdateRetCode = false;

        public FormDebugBiosWmi(enBIOSSecurityCommandTypes eCommandType, byte[] abyDataIn)
        {
            m_abyDataIn = abyDataIn;
            m_iCommandType = (int)eCommandType;
            InitializeComponent();
         }

        public FormDebugBiosWmi(enBIOSSecurityCommandTypes eCommandType, byte[] abyDataIn, byte[] abyDataOut, uint uiRetCode)
        {
            m_bUpdateRetCode = true;
            m_abyDataIn = abyDataIn;
            m_abyDataOut = abyDataOut;
            m_iCommandType = (int)eCommandType;
            m_uiRetCode = uiRetCode;
            InitializeComponent();
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            this.Dispose();
        }

        private void UpdateAllFields()
        {
            int iLoop;


            // Clearing first matters because switching format fires both radio handlers, so this
            // runs twice; without it each run would append a second copy.
            tbDataIn.ResetText();
            tbDataOut.ResetText();
            tbDataInView.ResetText();
            tbDataOutView.ResetText();

            tbCommand.Text = "0x" + m_iCommandType.ToString("X2");

            if (m_bUpdateRetCode == true)
            {
                // A return code of zero counts as success; any other value counts as failure.
                if (m_uiRetCode == 0)
                    btnContinue.Text = "Call to BIOS Succeeded.  Click here to Continue";
                else
                    btnContinue.Text = "Call to BIOS Failed.  Click here to Continue";
                tbRetCode.Text = "0x" + m_uiRetCode.ToString("X2");
            }

            if (m_abyDataIn != null)
            {

                for (iLoop = 0; iLoop < m_abyDataIn.Length; iLoop++)
                {
                    // Each byte becomes two characters, for example 0x41 gives "A." and 0x0A gives
                    // "..", so the view lines up with the two-digit hex dump.
                    if ((m_abyDataIn[iLoop] < ' ') || (m_abyDataIn[iLoop] > 0x7F))
                        tbDataInView.Text += "..";
                    else
                        tbDataInView.Text += (char)m_abyDataIn[iLoop] + ".";

                    // The break comes after the byte is appended once the index passes 256, so at
                    // most 258 bytes (indices 0 to 257) are shown.
                    if (iLoop > 256)
                        break;
                }
            }


            if (m_abyDataOut != null)
            {

                for (iLoop = 0; iLoop < m_abyDataOut.Length; iLoop++)
                {
                    if ((m_abyDataOut[iLoop] < ' '))
                        tbDataOutView.Text += "..";
                    else
                        tbDataOutView.Text += (char)m_abyDataOut[iLoop] + ".";


                    if (iLoop > 256)
                        break;
                }
            }

            if (m_abyDataIn != null)
            {

                for (iLoop = 0; iLoop < m_abyDataIn.Length; iLoop++)
                {
                    // For example 0x41 is written as "065 " in decimal or "41 " in hex.
                    if (m_bDec)
                        tbDataIn.Text += m_abyDataIn[iLoop].ToString("000");
                    else
                        tbDataIn.Text += m_abyDataIn[iLoop].ToString("X2");

                    tbDataIn.Text += " ";

                    if (iLoop > 256)
                        break;
                }

                // This shows the full array length even when the dump above stopped early.
                tbSizeIn.Text = m_abyDataIn.Length.ToString();
            }

            if (m_abyDataOut != null)
            {

                for (iLoop = 0; iLoop < m_abyDataOut.Length; iLoop++)
                {
                    if (m_bDec)
                        tbDataOut.Text += m_abyDataOut[iLoop].ToString("000");
                    else
                        tbDataOut.Text += m_abyDataOut[iLoop].ToString("X2");

                    tbDataOut.Text += " ";

                    if (iLoop > 256)
                        break;
                }

                tbSizeOut.Text = m_abyDataOut.Length.ToString();
            }


        }

        private void DebugBiosWmi_Load(object sender, EventArgs e)
        {
            UpdateAllFields();
        }

        /// <summary>
        /// Lets the code that created the form close it without going through the button.
        /// </summary>
        public void DestroyFormDebugBiosWmi()
        {
            this.Dispose();
        }

        private void lblCommand_Click(object sender, EventArgs e)
        {

        }

        private void rbHex_CheckedChanged(object sender, EventArgs e)
        {
            // Both handlers read rbDec, so whichever fires last leaves the same value.
            m_bDec = rbDec.Checked;
            UpdateAllFields();
        }

        private void rbDec_CheckedChanged(object sender, EventArgs e)
        {
            m_bDec = rbDec.Checked;
            UpdateAllFields();
        }
    }
}

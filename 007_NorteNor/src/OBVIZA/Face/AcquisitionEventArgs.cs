/*
 * Carries one capture feedback status from a face match in progress to Progress event handlers.
 */
using System;
using static NorteNor.PInvoke.WinBio;

namespace NorteNor.OBVIZA.Face
{
    public class AcquisitionEventArgs : EventArgs
    {
        public WINBIO_REJECT_DETAIL Status { get; }

        public AcquisitionEventArgs(WINBIO_REJECT_DETAIL status)
        {
            Status = status;
        }
    }
}

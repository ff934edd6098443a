/*
 * Constants for the face token: its id for token calls and the passthrough action code that
 * IsPreEnrolled sends.
 */
using System;

namespace NorteNor.PInvoke
{
    internal static class DPFPApiFace
    {
        public static readonly Guid DP_AUTH_FACE_HELLO_ID = new Guid("BB586688-C793-40A1-8394-D146D7BD1B47");

        public enum ACTION_FACE_TOKEN
        {
            WH_IS_ENROLLED = 1024
        }
    }
}

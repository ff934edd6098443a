/*
 * Carries the outcome of one face action from the page control to the result page: the native
 * return code, the action that ran, and the text to show.
 */
using Intel.Authenticate.Face.Helpers;

namespace Intel.Authenticate.Face
{
    public class ControlResponse
    {
        public const MfaReturnValue IaDefaultReturn = MfaReturnValue.SystemError;
        
        public MfaReturnValue IaReturnCode { get; set; }
        public IaAction Action { get; set; }
        public string Message { get; set; }

        public ControlResponse(MfaReturnValue iaReturnCode, IaAction action, string message)
        {
            IaReturnCode = iaReturnCode;
            Action = action;
            Message = message;
        }

        /// <summary>
        /// Starts as a failed Check with empty text, which the result managers then overwrite.
        /// </summary>
        public ControlResponse() 
            : this(IaDefaultReturn, IaAction.Check, "")
        {
        }
    }
}

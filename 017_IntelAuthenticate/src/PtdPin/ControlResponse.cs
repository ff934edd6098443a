/*
 * Carries the outcome of one enrollment action to the page: the native status code, the action
 * that produced it and the text to show.
 */
using Intel.Authenticate.PtdPin.Helpers;

namespace Intel.Authenticate.PtdPin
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
        /// Defaults to SystemError, Check and the unknown-error text; both result managers start
        /// here and overwrite every field.
        /// </summary>
        public ControlResponse() : this(IaDefaultReturn, IaAction.Check, Resources.Exception_UnknownError)
        {
        }
    }
}

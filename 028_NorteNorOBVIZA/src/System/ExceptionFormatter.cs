/*
 * Builds a one-line, user-facing error text from an exception: it unwraps wrappers to reach the
 * underlying cause, picks a numeric code suited to the exception type, cleans or replaces the
 * message, and appends the code in hex.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NorteNor.OBVIZA.Properties;

namespace System
{
    public static class ExceptionFormatter
    {
        public static string GetDisplayMessage (this Exception ex, string customMessage = null)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }

            // Unwrap an aggregate exception.
            if (ex is AggregateException aggregateException && aggregateException.InnerException != null)
            {
                ex = aggregateException.InnerException;
            }

            // Drill through invocation wrappers.
            while (ex is TargetInvocationException invocationException)
            {
                // Loops because invocation wrappers can be nested several levels deep.
                ex = invocationException.InnerException;
            }

            int errorCode = ex.HResult;
            string message = (customMessage ?? ex.Message).Trim();

            // Win32 has native error code.
            {
                if (ex is Win32Exception win32Exception)
                {
                    errorCode = win32Exception.NativeErrorCode;
                }
            }

            // COM has HRESULT.
            {
                if (ex is COMException comException)
                {
                    // Keeps only the text before a trailing parenthesized HRESULT part, e.g. "Call
                    // failed. (Exception from HRESULT: 0x1234)" yields "Call failed" after
                    // trimming spaces and dots, since the code is appended separately.
                    Match match = Regex.Match(message, @"(?<m>.*)\(.+HRESULT:.*?0x.+\)");
                    if (match.Success)
                    {
                        message = match.Groups["m"].Value.Trim(' ', '.');
                    }

                    errorCode = comException.ErrorCode;
                }
            }

            // Unauthorized.
            if (ex is UnauthorizedAccessException)
            {
                message = NorteNor.OBVIZA.Properties.Resources.Extensions_AccessDenied;
            }

            // Invalid SL layouts.
            if (errorCode == unchecked((int)0x81FF0001) ||
                errorCode == unchecked((int)0x81FF0002) ||
                errorCode == unchecked((int)0x81FF0003))
            {
                message = NorteNor.OBVIZA.Properties.Resources.Exceptions_PasswordFilter_InvalidLayout;
            }

            // X2 pads to at least two hex digits, so 5 prints as 0x05 and negative codes print in
            // eight-digit form; e.g. "Access denied." with code 5 gives "Access denied (0x05).".
            return $"{message.TrimEnd('.')} (0x{errorCode:X2}).";
        }
    }
}

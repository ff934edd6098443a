/*
 * Provides logging helpers that bracket a method's work with an entry line and an exit line, plus
 * a registry helper. A scope overload builds a tag from a type name and a method name, writes the
 * entry line at the chosen level, and returns a TraceScope that keeps the tag. Disposing that
 * scope, usually at the end of a using block, writes the matching exit line, and its info, warn,
 * error and verbose methods prefix each message with the tag. All output goes through
 * Logger.Instance, and DeletePolicyValue splits a combined path into a subkey and a value name
 * before deleting the value.
 */
using Brivovik.WMI.Provider.Policies.Authentication;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using com.hp.siam;
using com.hp.siam.models;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace Brivovik.Common
{
    public static class ClassExtensions
    {
        /// <summary>
        /// Builds the tag from the type's Name and the caller's member name, then logs the entry
        /// marker through Logger.Instance: info goes to information, trace to verbose, and debug to
        /// tracein. Example: type CM_AuthenticationPolicies and caller Reset give the line "\t&gt;
        /// CM_AuthenticationPolicies.Reset". Any other level writes no entry line, and the returned
        /// scope then writes no exit line either.
        /// </summary>
        public static TraceScope scope(this Logger logger, Type type, [CallerMemberName] String methodName = null, LogLevel level = LogLevel.trace)
        {
            var tag = type.Name + "." + methodName;

            switch (level)
            {
                case LogLevel.info:
                    Logger.Instance.information("\t> {0}", tag);
                    break;
                case LogLevel.trace:
                    Logger.Instance.verbose("\t> {0}", tag);
                    break;
                case LogLevel.debug:
                    Logger.Instance.tracein("\t> {0}", tag);
                    break;
            }
            
            return new TraceScope(tag, level);
        }
        /// <summary>
        /// In this overload level comes before methodName, so a caller that passes only the method
        /// name must use a named argument, as in methodName: "Reset".
        /// </summary>
        public static TraceScope scope<T>(this Logger logger, LogLevel level = LogLevel.trace, [CallerMemberName] String methodName = null)
        {
            return scope(logger, typeof(T), methodName, level);
        }

        /// <summary>
        /// For callers that name no type: the tag takes the calling method's type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TraceScope scope(this Logger logger, LogLevel level, [CallerMemberName] String methodName = null)
        {
            // Frame 0 is this method and frame 1 is its caller. NoInlining keeps this method as a
            // frame of its own so that index 1 still reaches the caller.
            return scope(logger, new System.Diagnostics.StackFrame(1, false).GetMethod().DeclaringType, methodName, level);
        }

        public static void DeletePolicyValue( this RegistryKey rootKey, string path )
        {
            // Example: "Software\\X\\Val" gives the value name "Val" and the subkey "Software\\X".
            var valueName = Path.GetFileName( path );
            var subkey = Path.GetDirectoryName( path );

            Logger.Instance.verbose( "subkey = {0}, value = {1}", subkey, valueName );

            // A path with no directory part, such as "Val", gives an empty subkey, so the value is
            // deleted from rootKey itself. Otherwise the subkey is opened writable, and the call
            // returns after logging when it does not exist.
            var key = string.IsNullOrWhiteSpace(subkey)? rootKey : rootKey.OpenSubKey( subkey, true );
            if ( key == null )
            {
                Logger.Instance.error( "Failed to open {0}", subkey );
                return;
            }
            
            // Passing false means a missing value is not an error, so a second delete of the same
            // path does nothing.
            key.DeleteValue( valueName, false );
        }
    }

    /// <summary>
    /// Holds only the tag and the level, so it can still write after Dispose. The message methods
    /// log at their own level whatever level the scope was opened with, and they treat message as a
    /// format string for args.
    /// </summary>
    public class TraceScope : IDisposable
    {
        private readonly string _scope;
        private readonly LogLevel _level;
        
        public TraceScope(String scope, LogLevel level = LogLevel.trace)
        {
            _scope = scope;
            _level = level;
        }

        public void info(String message, params object[] args)
        {
            Logger.Instance.information("\t  " + _scope + ": " + message, args);
        }

        public void warn(String message, params object[] args)
        {
            Logger.Instance.warning("\t? " + _scope + ": " + message, args);
        }

        public void error(String message, params object[] args)
        {
            Logger.Instance.error("\t\t! " + _scope + ": " + message, args);
        }

        public void verbose(String message, params object[] args)
        {
            Logger.Instance.verbose("\t  " + _scope + ": " + message, args);
        }


        /// <summary>
        /// Writes the exit marker at the same level as the entry line, so debug pairs tracein with
        /// traceout.
        /// </summary>
        public void Dispose()
        {
            switch (_level)
            {
                case LogLevel.info:
                    Logger.Instance.information("\t< {0}", _scope);
                    break;
                case LogLevel.trace:
                    Logger.Instance.verbose("\t< {0}", _scope);
                    break;
                case LogLevel.debug:
                    Logger.Instance.traceout("\t< {0}", _scope);
                    break;
            }
        }
    }
}

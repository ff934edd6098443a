/*
 * Adds AppDomain assembly-resolve handlers that run when the runtime cannot find an assembly by
 * itself. Register adds one handler for the life of the domain. That handler looks for a DLL with
 * the requested simple name in the directory of the executing assembly and loads it.
 * RedirectAssembly adds a handler for one short name. That handler rewrites the requested version,
 * public key token and culture, loads that identity, and removes itself on the first match.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace NorteNor.OBVIZA.Authentication.Com
{
    internal static class AssemblyResolver
    {
        /// <summary>
        /// Guard flag: a second Register call returns early, so the handler is not subscribed
        /// twice.
        /// </summary>
        private static Boolean isRegistered;
        private static String currentPath;
        public static void Register()
        {
            if (isRegistered)
                return;

            isRegistered = true;
            currentPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            System.AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);

            String codeBase = System.IO.Path.Combine(currentPath, name.Name + ".dll");
            // Returning null means this handler did not resolve the name, so normal resolution
            // goes on.
            if (!File.Exists(codeBase))
                return null;

            try
            {
                return Assembly.LoadFrom(codeBase);
            }
            catch
            {
                return null;
            }
        }

        public static void RedirectAssembly(string shortName, Version targetVersion, string publicKeyToken)
        {
            ResolveEventHandler handler = null;

            handler = (sender, args) =>
            {
                var requestedAssembly = new AssemblyName(args.Name);
                if (requestedAssembly.Name != shortName)
                    return null;

                requestedAssembly.Version = targetVersion;

                // Parses a throwaway display name so AssemblyName turns the hex token string into
                // the token bytes.
                var publicKey = new AssemblyName("x, PublicKeyToken=" + publicKeyToken).GetPublicKeyToken();
                requestedAssembly.SetPublicKeyToken(publicKey);
                requestedAssembly.CultureInfo = CultureInfo.InvariantCulture;

                // Unsubscribes before loading, so the handler fires at most once and cannot
                // re-enter itself if the load raises the event again.
                System.AppDomain.CurrentDomain.AssemblyResolve -= handler;
                return Assembly.Load(requestedAssembly);
            };

            System.AppDomain.CurrentDomain.AssemblyResolve += handler;
        }
    }
}

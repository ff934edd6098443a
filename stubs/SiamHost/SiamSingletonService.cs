// Stand-in for the WMI host framework's service side (com.hp.siam), outside code that can't be
// had: it decodes a request document, raises the provider's get/put/exec and managed-mode events
// with the decoded directives, and writes the answers into the response document, as the host
// would. Request documents (the host's own format is not visible, so this one is plain):
//   <request managed="true|false" verbose="true|false">
//     <get name="…"/>  or  <put name="…" value="…"/>  or  <exec method="…"><parameter value="…"/></exec>
//   </request>
// managed="true" hands the document's puts to the providers as the managed policy (they are not
// answered again as puts); managed="false" leaves managed mode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace com.hp.siam
{
    public class SiamGetMethodEventArgs : EventArgs { public IEnumerable Request { get; set; } public SiamGetResponse Response { get; set; } }

    public class SiamPutMethodEventArgs : EventArgs { public IEnumerable Request { get; set; } public SiamPutResponse Response { get; set; } }

    public class SiamExecMethodEventArgs : EventArgs { public IEnumerable Request { get; set; } public SiamExecResponse Response { get; set; } }

    public class SiamToggleManagedModeArgs : EventArgs { public IEnumerable Policy { get; set; } }

    public class DocumentParser
    {
        public DocumentDispositionCode DecodeRequestDirectives(string xmlDocument, out List<SiamDirective> directives, out bool verboseLogging, SiamRequestDirectiveType type)
        {
            bool? managed;
            return Decode(xmlDocument, type, out directives, out verboseLogging, out managed);
        }

        /// <summary>
        /// A document that does not parse, or that holds a directive of another kind than the call
        /// takes, is refused as a whole.
        /// </summary>
        internal static DocumentDispositionCode Decode(string xmlDocument, SiamRequestDirectiveType type, out List<SiamDirective> directives, out bool verboseLogging, out bool? managed)
        {
            directives = new List<SiamDirective>();
            verboseLogging = false;
            managed = null;
            XElement root;
            try
            {
                root = XElement.Parse(xmlDocument);
                verboseLogging = (bool?)root.Attribute("verbose") ?? false;
                managed = (bool?)root.Attribute("managed");
            }
            catch (Exception)
            {
                return DocumentDispositionCode.DDC_MalformedDocument;
            }
            if (root.Name != "request")
                return DocumentDispositionCode.DDC_MalformedDocument;
            foreach (var e in root.Elements())
            {
                if (e.Name.LocalName != type.ToString().ToLowerInvariant())
                    return DocumentDispositionCode.DDC_UnexpectedDirective;
                if (type == SiamRequestDirectiveType.Get)
                    directives.Add(new SiamGet { Name = (string)e.Attribute("name") });
                else if (type == SiamRequestDirectiveType.Put)
                    directives.Add(new SiamPut { Name = (string)e.Attribute("name"), Value = (string)e.Attribute("value") });
                else
                    directives.Add(new SiamExec { Method = (string)e.Attribute("method"), Parameters = e.Elements("parameter").Select(p => new SiamExecParameter { Value = (string)p.Attribute("value") }).ToList() });
            }
            return DocumentDispositionCode.DDC_Success;
        }
    }

    public abstract class SiamSingletonService
    {
        public static Logger logger = Logger.Instance;

        public static event EventHandler<SiamGetMethodEventArgs> OnGetMethodCalled;
        public static event EventHandler<SiamPutMethodEventArgs> OnPutMethodCalled;
        public static event EventHandler<SiamExecMethodEventArgs> OnExecMethodCalled;
        public static event EventHandler<SiamToggleManagedModeArgs> OnEnterManagedMode;
        public static event EventHandler<SiamToggleManagedModeArgs> OnExitManagedMode;

        private static bool managed;

        /// <summary>
        /// Direct WMI changes (the I1 interface) are allowed while the host does not manage the policies.
        /// </summary>
        public bool IsI1Allowed => !managed;

        public string CorrelationID => GetType().GetCustomAttributes(typeof(SiamProviderAttribute), true).Cast<SiamProviderAttribute>().FirstOrDefault()?.CorrelationID;

        private delegate int ToXml(DocumentDispositionCode code, out string xmlDocument);

        public static int getImpl(string xmlDocument, out string xmlResponse)
        {
            return Dispatch(xmlDocument, out xmlResponse, SiamRequestDirectiveType.Get, request =>
            {
                var args = new SiamGetMethodEventArgs { Request = request };
                OnGetMethodCalled?.Invoke(null, args);
                return args.Response == null ? null : (ToXml)args.Response.toXml;
            });
        }

        public static int putImpl(string xmlDocument, out string xmlResponse)
        {
            return Dispatch(xmlDocument, out xmlResponse, SiamRequestDirectiveType.Put, request =>
            {
                var args = new SiamPutMethodEventArgs { Request = request };
                OnPutMethodCalled?.Invoke(null, args);
                return args.Response == null ? null : (ToXml)args.Response.toXml;
            });
        }

        public static int execImpl(string xmlDocument, out string xmlResponse)
        {
            return Dispatch(xmlDocument, out xmlResponse, SiamRequestDirectiveType.Exec, request =>
            {
                var args = new SiamExecMethodEventArgs { Request = request };
                OnExecMethodCalled?.Invoke(null, args);
                return args.Response == null ? null : (ToXml)args.Response.toXml;
            });
        }

        /// <summary>
        /// Returns the document's disposition code: a refused document gets an empty response, and
        /// a call that no provider answers gets DDC_NoProvider.
        /// </summary>
        private static int Dispatch(string xmlDocument, out string xmlResponse, SiamRequestDirectiveType type, Func<List<SiamDirective>, ToXml> raise)
        {
            xmlResponse = "";
            List<SiamDirective> directives;
            bool verboseLogging;
            bool? enter;
            var code = DocumentParser.Decode(xmlDocument, type, out directives, out verboseLogging, out enter);
            if (code != DocumentDispositionCode.DDC_Success)
                return (int)code;
            if (enter == true)
            {
                managed = true;
                var policy = directives.OfType<SiamPut>().ToList();
                directives = directives.Except(policy).ToList();
                OnEnterManagedMode?.Invoke(null, new SiamToggleManagedModeArgs { Policy = policy });
            }
            else if (enter == false)
            {
                managed = false;
                OnExitManagedMode?.Invoke(null, new SiamToggleManagedModeArgs());
            }
            var toXml = raise(directives);
            return toXml == null ? (int)DocumentDispositionCode.DDC_NoProvider : toXml(DocumentDispositionCode.DDC_Success, out xmlResponse);
        }
    }
}

namespace com.hp.siam.attributes
{
    /// <summary>
    /// Registers a provider class with the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SiamProviderAttribute : Attribute
    {
        public string ID { get; set; }
        public string CorrelationID { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Publisher { get; set; }
        public bool SupportsRollback { get; set; }
    }
}

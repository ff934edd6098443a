// Stand-in for the WMI host framework's request and response model (com.hp.siam.models), outside
// code that can't be had: the directives the host decodes from a request document, the items the
// providers answer with, and the response documents the host writes from them.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace com.hp.siam
{
    /// <summary>
    /// Success is 0; the spellings the providers use for one outcome share its value.
    /// </summary>
    public enum ItemDispositionCode
    {
        Success,
        PropertyNotFound,
        ValueNotSet,
        FailedForUnknownReason,
        CannotChangePolicy,
        CannotChangePolicyTime,
        Ok = Success,
        None = Success,
        NoSuchName = PropertyNotFound,
        UnsupportedPolicyName = PropertyNotFound,
        BadValue = ValueNotSet,
    }

    public enum DocumentDispositionCode
    {
        DDC_Success,
        DDC_MalformedDocument,
        DDC_UnexpectedDirective,
        DDC_NoProvider,
    }

    public enum SiamRequestDirectiveType { Get, Put, Exec }
}

namespace com.hp.siam.models
{
    public abstract class SiamDirective
    {
        public static IDictionary<ItemDispositionCode, string> ItemDispositionCodeDictionary = new Dictionary<ItemDispositionCode, string>
        {
            { ItemDispositionCode.Success, "Success" },
            { ItemDispositionCode.PropertyNotFound, "No such name" },
            { ItemDispositionCode.ValueNotSet, "Bad value" },
            { ItemDispositionCode.FailedForUnknownReason, "Failed for an unknown reason" },
            { ItemDispositionCode.CannotChangePolicy, "Cannot change the policy" },
            { ItemDispositionCode.CannotChangePolicyTime, "Cannot change the policy: timed out" },
        };
    }

    public class SiamGet : SiamDirective { public string Name { get; set; } }

    public class SiamPut : SiamDirective { public string Name { get; set; } public string Value { get; set; } }

    public class SiamExecParameter { public string Value { get; set; } }

    public class SiamExec : SiamDirective
    {
        public string Method { get; set; }
        public IEnumerable<SiamExecParameter> Parameters { get; set; }
    }

    public class SiamGetItemResponse
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string InterpretAs { get; set; }
        public long Code { get; set; }
        public string Info { get; set; }
    }

    public class SiamPutItemResponse
    {
        public string Name { get; set; }
        public string InterpretAs { get; set; }
        public long Code { get; set; }
        public string Info { get; set; }
    }

    public class SiamExecResponseMethodItem
    {
        public string Method { get; set; }
        public List<SiamExecParameter> Parameters { get; set; }
        public long Code { get; set; }
        public string Info { get; set; }
    }

    public class SiamGetResponse
    {
        public List<SiamGetItemResponse> responses { get; set; }

        public int toXml(DocumentDispositionCode code, out string xmlDocument)
        {
            return Response.Write(code, responses?.Select(r => new XElement("item", Response.Attr("name", r.Name), Response.Attr("value", r.Value),
                Response.Attr("interpretAs", r.InterpretAs), Response.Attr("code", r.Code), Response.Attr("info", r.Info))), out xmlDocument);
        }
    }

    public class SiamPutResponse
    {
        public List<SiamPutItemResponse> responses { get; set; }

        public int toXml(DocumentDispositionCode code, out string xmlDocument)
        {
            return Response.Write(code, responses?.Select(r => new XElement("item", Response.Attr("name", r.Name),
                Response.Attr("interpretAs", r.InterpretAs), Response.Attr("code", r.Code), Response.Attr("info", r.Info))), out xmlDocument);
        }
    }

    public class SiamExecResponse
    {
        public List<SiamExecResponseMethodItem> responses { get; set; }

        public int toXml(DocumentDispositionCode code, out string xmlDocument)
        {
            return Response.Write(code, responses?.Select(r => new XElement("method", Response.Attr("name", r.Method), Response.Attr("code", r.Code), Response.Attr("info", r.Info),
                r.Parameters?.Select(p => new XElement("parameter", Response.Attr("value", p.Value))))), out xmlDocument);
        }
    }

    /// <summary>
    /// The response document: &lt;response code="…"&gt; holding one element per answered directive.
    /// </summary>
    internal static class Response
    {
        public static XAttribute Attr(string name, object value) => value == null ? null : new XAttribute(name, value);

        public static int Write(DocumentDispositionCode code, IEnumerable<XElement> items, out string xmlDocument)
        {
            xmlDocument = new XElement("response", new XAttribute("code", (int)code), items).ToString();
            return (int)code;
        }
    }
}

/*
 * Provides the shared request handling for policy providers exposed through WMI. The constructor
 * initializes the native library with DPFPInit, and the finalizer tears it down with DPFPTerm, so
 * each live instance is paired with one init and one term call. Derived providers call one of the
 * Process overloads with an XML request and a per-item callback. The overload parses the
 * directives, runs the callback on each in order, and serializes the collected item responses back
 * to XML.
 */
namespace Brivovik.WMI.Provider {
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Runtime.InteropServices;
using com.hp.siam;
using com.hp.siam.models;
using Brivovik.Common;
using Convert = System.Convert;

/// <summary>
/// This is a base class for all policies providers. It handles all the common operations for request processing.
/// </summary>
[ManagementEntity]
public abstract class CM_PolicyProviderBase : SiamSingletonService
{
    [DllImport("DPFPApi.dll", CharSet = CharSet.Unicode)]
    private static extern int DPFPInit();

    [DllImport("DPFPApi.dll", CharSet = CharSet.Unicode)]
    private static extern int DPFPTerm();

    protected CM_PolicyProviderBase()
        : base()
    {
        // A negative result is a failure code. Throwing here means no provider object exists
        // unless the native library initialized, and the code is kept as the COMException's
        // HRESULT.
        var result = DPFPInit();
        if (result < 0)
        {
            throw new COMException("DPFPInit", result);
        }
    }

    ~CM_PolicyProviderBase()
    {
        // Failures are logged rather than propagated, because an exception escaping a finalizer
        // would terminate the process.
        try
        {
            var result = DPFPTerm();
            if (result < 0)
            {
                throw new COMException("DPFPInit", result);
            }
        }
        catch (Exception e)
        {
            logger.error(e.Message);
        }
    }

    /// <summary>
    /// Handles Get requests. When decoding fails it returns the parser's code with an empty
    /// response; otherwise it returns the code from toXml, with one response per directive in
    /// request order.
    /// </summary>
    protected static int Process(string xmlDocument, out string xmlResponse, Func<SiamGet, SiamGetItemResponse> onGet)
    {
        logger.verbose("xmlDocument:\r\n{0}", xmlDocument);

        List<SiamDirective> directives;
        bool verboseLogging = false;
        var parseResult = new DocumentParser().DecodeRequestDirectives(xmlDocument, out directives, out verboseLogging, SiamRequestDirectiveType.Get);

        if (parseResult != DocumentDispositionCode.DDC_Success)
        {
            logger.error("failed to process input");
            xmlResponse = "";
            return (int)parseResult;
        }

        // Cast throws InvalidCastException unless the parser, asked for Get directives, returned
        // only SiamGet items. A callback that throws aborts the whole response.
        return (int)(new SiamGetResponse()
        {
            responses = (from item in directives.Cast<SiamGet>() select onGet(item)).ToList()
        }).toXml(DocumentDispositionCode.DDC_Success, out xmlResponse);
    }

    /// <summary>
    /// Same flow as the Get overload, but for Put directives, each answered by one
    /// SiamPutItemResponse.
    /// </summary>
    protected static int Process(string xmlDocument, out string xmlResponse, Func<SiamPut, SiamPutItemResponse> onPut)
    {
        logger.verbose("xmlDocument:\r\n{0}", xmlDocument);

        List<SiamDirective> directives;
        bool verboseLogging = false;
        var parseResult = new DocumentParser().DecodeRequestDirectives(xmlDocument, out directives, out verboseLogging, SiamRequestDirectiveType.Put);

        if (parseResult != DocumentDispositionCode.DDC_Success)
        {
            logger.error("failed to process input");
            xmlResponse = "";
            return (int)parseResult;
        }

        return (int)(new SiamPutResponse()
        {
            responses = (from item in directives.Cast<SiamPut>() select onPut(item)).ToList()
        }).toXml(DocumentDispositionCode.DDC_Success, out xmlResponse);
    }

    /// <summary>
    /// Same flow for Exec directives: each directive's callback result becomes one method item in
    /// the response.
    /// </summary>
    protected static int Process(string xmlDocument, out string xmlResponse, Func<SiamExec, SiamExecResponseMethodItem> onExec)
    {
        logger.verbose("xmlDocument:\r\n{0}", xmlDocument);

        var parser = new DocumentParser();
        List<SiamDirective> directives;
        bool verboseLogging = false;
        DocumentDispositionCode parseResult = parser.DecodeRequestDirectives(xmlDocument, out directives, out verboseLogging, SiamRequestDirectiveType.Exec);

        if (parseResult != DocumentDispositionCode.DDC_Success)
        {
            logger.error("failed to process input");
            xmlResponse = "";
            return (int)parseResult;
        }

        logger.verbose("Building response");

        return (int)(new SiamExecResponse()
        {
            responses = (from item in directives.Cast<SiamExec>() select onExec(item)).ToList()
        }).toXml(DocumentDispositionCode.DDC_Success, out xmlResponse);
    }
}
}

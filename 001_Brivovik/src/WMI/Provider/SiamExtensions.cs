/*
 * Builds item responses for Get, Put and Exec directives, echoing the request's name or method and
 * filling in a disposition code with its text from SiamDirective.ItemDispositionCodeDictionary.
 */
using com.hp.siam.models;
namespace Brivovik.WMI.Provider {
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using com.hp.siam;

    internal static class SiamExtensions
    {
        /// <summary>
        /// Builds a success response carrying value.ToString(), so a null value throws
        /// NullReferenceException; interpretAs defaults to "string".
        /// </summary>
        public static SiamGetItemResponse RespondWith(this SiamGet request, object value, string interpretAs = "string") => new SiamGetItemResponse()
        {
            Name = request.Name,
            Value = value.ToString(),
            InterpretAs = interpretAs,
            Code = (int)ItemDispositionCode.Success,
            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
        };

        /// <summary>
        /// Builds a coded response with an empty value and no interpretAs set.
        /// </summary>
        public static SiamGetItemResponse RespondWith(this SiamGet request, ItemDispositionCode code) => new SiamGetItemResponse()
        {
            Name = request.Name,
            Value = "",
            Code = (int)code,
            Info = SiamDirective.ItemDispositionCodeDictionary[code]
        };

        public static SiamPutItemResponse RespondWith(this SiamPut request, ItemDispositionCode code) => new SiamPutItemResponse()
        {
            Name = request.Name,
            Code = (int)code,
            Info = SiamDirective.ItemDispositionCodeDictionary[code]
        };

        /// <summary>
        /// The cast needs request.Parameters to actually be a List&lt;SiamExecParameter&gt;,
        /// otherwise it throws InvalidCastException. The same list object is returned, not a copy.
        /// </summary>
        public static SiamExecResponseMethodItem RespondWith(this SiamExec request, ItemDispositionCode code) => new SiamExecResponseMethodItem()
        {
            Method = request.Method,
            Parameters = (List<SiamExecParameter>)request.Parameters,
            Code = (int)code,
            Info = SiamDirective.ItemDispositionCodeDictionary[code]
        };
    }
}

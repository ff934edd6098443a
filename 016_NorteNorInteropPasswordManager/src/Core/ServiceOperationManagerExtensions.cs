/*
 * Extension methods on an operation id that await its result through ServiceOperationManager and
 * can deserialize the returned JSON with the given settings, tracing the raw text first.
 */
namespace NorteNor.Interop.PasswordManager.Core
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using global::NorteNor.Trace;

    using Newtonsoft.Json;

    internal static class ServiceOperationManagerExtensions
    {
        public static Task<string> Result(this ulong operationId, bool throwOnTimeout = false)
        {
            return ServiceOperationManager.Instance.Invoke(operationId);
        }

        public static async Task<T> Result<T>(this ulong operationId, JsonSerializerSettings serializerSettings)
        {
            using (DP.Trace.Hdr(nameof(Result)))
            {
                DP.Trace.Message(typeof(T).ToString());

                var operationResult = await operationId.Result();

                DP.Json(DP.Trace, operationResult);

                // The caller's settings and their converters decide the shape; a server failure
                // surfaces before this line as the exception from Invoke.
                return JsonConvert.DeserializeObject<T>(operationResult, serializerSettings);
            }
        }

        public static async Task<IReadOnlyList<T>> ResultList<T>(this ulong operationId, JsonSerializerSettings serializerSettings)
        {
            var result = await operationId.Result<IReadOnlyList<T>>(serializerSettings);
            // A JSON "null" result deserializes to null and becomes an empty read-only list here.
            return result ?? new List<T>().AsReadOnly();
        }
    }
}

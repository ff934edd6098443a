using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager
{
	internal static class DP
	{
		public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);

		[SuppressMessage("ReSharper", "SpecifyACultureInStringConversionExplicitly")]
		public static void Json(this DPTraceSource traceSource, string json)
		{
			// The global JSON switch is checked first, so the JSON is never parsed when it is off.
			if (!TraceOptions.TraceJson)
			{
				return;
			}

			if (!traceSource.Options.IsEnabled)
			{
				return;
			}

			if (!string.IsNullOrWhiteSpace(json))
			{
				// Invalid JSON makes JToken.Parse throw here, so callers only pass JSON they have
				// already received as text.
				var traceLines = JToken.Parse(json).ToString(Formatting.Indented).Split(Environment.NewLine.ToCharArray(),
					StringSplitOptions.RemoveEmptyEntries);
				foreach (var i in traceLines)
				{
					traceSource.Message(i);
				}
			}
			else
			{
				traceSource.Message("Empty json.");
			}
		}

		public static void StackTrace(this DPTraceSource traceSource, Exception ex)
		{
			if (!traceSource.Options.IsEnabled)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(ex.StackTrace))
			{
				traceSource.Message("empty stack trace");
				return;
			}

			// Splitting on both newline characters with RemoveEmptyEntries drops the blank entries
			// that a CR LF pair would leave.
			var traceLines = ex.StackTrace.Split(Environment.NewLine.ToCharArray(),
				StringSplitOptions.RemoveEmptyEntries);
			foreach (var i in traceLines)
			{
				traceSource.Message(i);
			}
		}
	}
}

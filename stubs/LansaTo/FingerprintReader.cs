// Stand-in for the fingerprint reader device behind the LansaTo engine. There is no device here:
// its input is given by calls (a reader plugged in or out, a finger put on it), and it keeps the
// fingerprint templates that the engine enrolls, as a reader that stores them does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LansaTo
{
    public static class FingerprintReader
    {
        /// <summary>Scans of a lower quality (0-100) are rejected.</summary>
        public const int MinimumQuality = 40;

        /// <summary>Scans that the enrollment of one finger takes.</summary>
        public const int ScansPerFinger = 4;

        private static readonly object locker = new object();
        private static readonly Dictionary<string, Dictionary<uint, string>> templates = new Dictionary<string, Dictionary<uint, string>>(StringComparer.OrdinalIgnoreCase);
        private static int readerCount;

        internal static event Action ConnectionChanged = delegate { };
        internal static event Action<string, int> Touched = delegate { };

        public static int ReaderCount => readerCount;

        public static bool IsConnected => readerCount > 0;

        /// <summary>A reader that scans several fingers at once (enrollment uses the multi-finger view).</summary>
        public static bool IsMultifinger { get; set; }

        public static void Connect()
        {
            readerCount++;
            ConnectionChanged();
        }

        public static void Disconnect()
        {
            readerCount = Math.Max(0, readerCount - 1);
            ConnectionChanged();
        }

        /// <summary>A finger touches the reader: print is its ridge pattern, quality that of the scan (0-100).</summary>
        public static void Touch(string print, int quality)
        {
            if (!IsConnected)
                throw new InvalidOperationException("No fingerprint reader is connected.");
            Touched(print, quality);
        }

        internal static Dictionary<uint, string> GetTemplates(string user)
        {
            lock (locker)
                return templates.TryGetValue(user, out var fingers) ? new Dictionary<uint, string>(fingers) : new Dictionary<uint, string>();
        }

        internal static void SetTemplates(string user, Dictionary<uint, string> fingers)
        {
            lock (locker)
                templates[user] = new Dictionary<uint, string>(fingers);
        }

        /// <summary>The user one of whose enrolled fingers has this print, or null.</summary>
        internal static string Identify(string print)
        {
            lock (locker)
                return templates.Where(p => p.Value.ContainsValue(print)).Select(p => p.Key).FirstOrDefault();
        }

        /// <summary>Returns the reader to its factory condition: every template is deleted.</summary>
        internal static void Cleanup()
        {
            if (!IsConnected)
                throw new InvalidOperationException("No fingerprint reader is connected.");
            lock (locker)
                templates.Clear();
        }
    }
}

/*
 * Holds one public static string field set to String.Empty.
 */
using System;

namespace BelviMex
{
    public static class Constants
    {
        public static string EmptyString = String.Empty;
    }
}

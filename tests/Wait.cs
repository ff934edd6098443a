using System;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    internal static class Wait
    {
        /// <summary>
        /// Waits for a change that events bring in on other threads; fails when it has not come
        /// within ten seconds.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !Holds(condition); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(Holds(condition));
        }

        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}

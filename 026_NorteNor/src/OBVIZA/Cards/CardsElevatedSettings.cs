using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Cards;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Cards
{
    /// <summary>
    /// COM-visible so it can be created through an elevation moniker; the cards policy is written
    /// in that elevated instance.
    /// </summary>
    [ComVisible(true)]
    [Guid("3F0B7E52-6C1A-4D8E-B2A7-91C5E4D60F18")]
    public class CardsElevatedSettings : ElevationMonikerBase, ICardsElevatedSettings
    {
        /// <summary>
        /// Static, so policy registration runs once per process however many instances are created.
        /// </summary>
        private static bool isInitialized;

        public CardsElevatedSettings()
        {
            if (DPEnvironment.DPApiCore == null)
                DPEnvironment.DPApiCore = new DPApiCore();

            if (!isInitialized)
            {
                DPEnvironment.DPApiCore.RegisterPolicyCards();
                isInitialized = true;
            }
        }

        public void Save(bool lockOnSmartCardRemove)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    DPEnvironment.DPApiCore.TrySetPolicyValue(PolicyKeysCards.LockOnSmartCardRemove, lockOnSmartCardRemove);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);
                    throw;
                }
            }
        }

        public void RestoreDefaults()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    DPEnvironment.DPApiCore.TryDeletePolicyValue(PolicyKeysCards.LockOnSmartCardRemove);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);
                    throw;
                }
            }
        }
    }
}

using System;
using Autofac;
using NorteNor.OBVIZA.VirtualCard.Interop;

namespace NorteNor.OBVIZA.VirtualCard
{
    /// <summary>
    /// Autofac module of the virtual smart card: the token provider, initialized (TPM check) when
    /// first resolved. The assembly has no pages, so every mode registers the same.
    /// </summary>
    public class VirtualCardModule : Module
    {
        /// <summary>
        /// Accepts only "console", "userEnrollment" or "authentication"; anything else throws.
        /// </summary>
        public VirtualCardModule(string mode)
        {
            switch (mode)
            {
                case "console":
                case "userEnrollment":
                case "authentication":
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<VirtualCardTokenProvider>().As<IVirtualCardTokenProvider>()
                .OnActivating(p => p.Instance.Initialize())
                .InstancePerLifetimeScope();
        }
    }
}

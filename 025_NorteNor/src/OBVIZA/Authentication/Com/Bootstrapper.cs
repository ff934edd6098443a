/*
 * Switches Caliburn.Micro's global platform provider to a per-thread one, then builds an Autofac
 * container and wires Caliburn.Micro to it. Configure first settles the SynoVex flag and fills
 * DPEnvironment's API core and user operation factory. The container registers those same
 * instances, so the static environment and resolved services share them. After the build, it adds
 * loaded NorteNor.OBVIZA assemblies to Caliburn's assembly source and routes IoC lookups to the
 * container. Any failure is traced and rethrown.
 */
using System;
using System.Linq;
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.Authentication;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using Module = Autofac.Module;

namespace NorteNor.OBVIZA.Authentication.Com
{
    public class Bootstrapper
    {
        public IContainer Container { get; private set; }

        public Bootstrapper()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    // Set before Configure, so Caliburn calls made during setup already use the
                    // per-thread provider.
                    PlatformProvider.Current = new MultiThreadXamlPlatformProvider();
                    Configure();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        private void Configure()
        {
            SynoVex.LoadIsIntelAuthenticateEnabled();
            // The enabled flag stays true only when the policy check also passes.
            if (SynoVex.IsIntelAuthenticateEnabled)
                SynoVex.IsIntelAuthenticateEnabled = IntelApiCore.CheckPolicyIsInstalled();

            // Values already set are kept, and defaults are created only when they are missing.
            if (DPEnvironment.DPApiCore == null)
                DPEnvironment.DPApiCore = new IntelApiCore();

            if (DPEnvironment.UserOperationFactory == null)
                DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();

            var builder = new ContainerBuilder();
            // One shared instance answers all three service types.
            builder.RegisterType<ComWindowManager>().AsSelf().As<IWindowManager>().As<IComWindowManager>().SingleInstance();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            // Each lifetime scope gets a plain XamlPlatformProvider, separate from the global
            // PlatformProvider.Current.
            builder.Register(p => new XamlPlatformProvider()).As<IPlatformProvider>().InstancePerLifetimeScope();
            builder.RegisterInstance(DPEnvironment.DPApiCore).As<IDPApiCore>().SingleInstance();
            builder.RegisterInstance(DPEnvironment.UserOperationFactory).As<IUserOperationFactory>().SingleInstance();
            builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().InstancePerLifetimeScope();
            builder.RegisterType<MessageBoxViewModel>().AsSelf().InstancePerDependency();
            builder.RegisterPlugins(PluginIds.VerifyIdentity);
            Container = builder.Build();

            // Except drops assemblies that are already listed, so running this again adds no
            // duplicates.
            AssemblySource.Instance.AddRange(
                AppDomain.CurrentDomain.GetAssemblies().Where(p => p.FullName.StartsWith("NorteNor.OBVIZA")).Except(AssemblySource.Instance));

            ExceptionHandlingExtensions.WindowManager = Container.Resolve<IWindowManager>();
            CaliburnExtensions.EnableActionMessageExtensions();

            ViewModelBinder.ApplyConventionsByDefault = false;
            SimpleViewLocator.Enable();
            // A null or empty key resolves by type alone; any other key resolves the named
            // registration.
            IoC.GetInstance = (type, key) => string.IsNullOrEmpty(key)
                ? Container.Resolve(type)
                : Container.ResolveNamed(key, type);
        }
    }
}

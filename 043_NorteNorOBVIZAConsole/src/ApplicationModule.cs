/*
 * Registers the console's services with Autofac and points Caliburn at the assemblies that hold
 * its view models and views. The window manager, event aggregator, platform provider and DP API
 * core are single shared instances. The message box view model is new on every resolve, and the
 * authentication manager is one per lifetime scope.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Authentication;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using Autofac;
using Autofac.Core;

namespace NorteNor.OBVIZA.Console
{
    internal class ApplicationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            //Dialog
            builder.RegisterType<MessageBoxViewModel>()
                .AsSelf()
                .InstancePerDependency();

            //caliburn
            builder.RegisterType<DefaultWindowManager>().As<IWindowManager>().SingleInstance();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterInstance(PlatformProvider.Current).As<IPlatformProvider>().SingleInstance();

            // AutoActivate resolves the navigation manager as soon as the container is built;
            // OnActivated then calls Build with the extension Id declared on ShellViewModel.
            builder.RegisterType<NavigationManager>().As<INavigationManager>()
                .AsSelf()
                .OnActivated(p => p.Instance.Build(ExtensionAttribute.GetExtensionAttribute<ShellViewModel>().Id))
                .SingleInstance().AutoActivate();

            builder.RegisterType<AuthenticationManager>()
                .As<IAuthenticationManager>()
                .InstancePerLifetimeScope();

            builder.RegisterInstance(DPEnvironment.DPApiCore)
                .As<IDPApiCore>()
                .SingleInstance();

            AssemblySource.Instance.RegisterAssembly(typeof(MessageBoxViewModel).Assembly);
            AssemblySource.Instance.RegisterAssembly(typeof(DefaultWindowManager).Assembly);
            AssemblySource.Instance.RegisterAssembly(typeof(AuthenticationShellViewModel).Assembly);
        }
    }
}

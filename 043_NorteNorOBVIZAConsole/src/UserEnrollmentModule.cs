/*
 * Registers ContentViewModel as an extension, one per lifetime scope. Configure(false) is called
 * on each new instance before it is returned.
 */
using Autofac;
using NorteNor.OBVIZA.Console.Extensions;

namespace NorteNor.OBVIZA.Console
{
	public class UserEnrollmentModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<ContentViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata()
				.OnActivating(p => p.Instance.Configure(false))
				.InstancePerLifetimeScope();
		}
	}
}

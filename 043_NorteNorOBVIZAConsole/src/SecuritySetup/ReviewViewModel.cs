using System.Diagnostics;
using System.Reflection;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA.Console.Properties;

namespace NorteNor.OBVIZA.Console.SecuritySetup
{
    /// <summary>
    /// The wizard's last step: the review groups filed under its id, each with the tiles of what
    /// was set up. Finish records the setup as done and starts the console anew in its normal mode.
    /// </summary>
    [Extension("658ADCFA-EBAD-41C5-A800-CF68483829F6", "F06BF41A-882D-42B5-9C30-8948F62555F3", Order = int.MaxValue)]
    public class ReviewViewModel : Conductor<IExtension>.Collection.AllActive, IExtension
    {
        private readonly ILifetimeScope lifetimeScope;

        public ReviewViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;

            DisplayName = Resources.SecuritySetup_Review_DisplayName;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            Items.AddRange(lifetimeScope.GetChildrenExtensions(ExtensionAttribute.GetExtensionAttribute<ReviewViewModel>().Id));
        }

        public void Finish()
        {
            // Setup mode is chosen again at every start until these flags are set (Bootstrapper.DetectSecuritySetup).
            if (CurrentUserInformation.IsAdministrator())
            {
                SecuritySetupInformation.SetMachineConfigured();
            }
            SecuritySetupInformation.SetUserEnrollmentCompleted();

            // The new process starts once this one has released its single-instance objects.
            Program.Exit += (s, e) => Process.Start(Assembly.GetExecutingAssembly().Location);
            System.Windows.Application.Current.Shutdown(0);
        }
    }
}

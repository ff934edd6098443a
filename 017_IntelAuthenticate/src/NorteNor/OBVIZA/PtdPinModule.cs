using System;
using NorteNor.OBVIZA;
using NorteNor.Interop;
using Autofac;
using Caliburn.Micro;
using Intel.Authenticate.PtdPin;
using Intel.Authenticate.PtdPin.ExternalCalls;

namespace NorteNor.OBVIZA
{	//The class must be "NorteNor.OBVIZA.PtdPinModule"
	/// <summary>
	/// Registered as an Autofac module; Load adds every tile, menu item and page below, or adds
	/// nothing at all.
	/// </summary>
	public class PtdPinModule : Module
    {
        /// <summary>
        /// The home, authentication and credential tiles all share this tile ID and are told apart
        /// by their registration IDs.
        /// </summary>
        private const string PTDPIN_TILE = "PtdPin.Tile";
        private const string PTDPIN_DISPLAY_NAME = "Intel Protected PIN";
        /// <summary>
        /// Must match the page view model's Extension attribute ID ("PtdPin.Page") so that
        /// navigation reaches the enrollment page.
        /// </summary>
        private const string PTDPIN_NAVIGATETOPAGEID = "PtdPin.Page";
        private const string PTDPIN_MENUID = "PtdPin.Menu";
        // Using user's own version of this icon resource would work as well as long as key name is the same
        private const string PTDPIN_ICON = "IntelPinIcon";
        
        /// <summary>
        /// If the native MFA library cannot be loaded, Load returns before any registration, so
        /// none of the plug-in's tiles, menu entries or pages appear.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Here the helper is used only to probe whether the library loads; it is not kept
            // afterwards.
            var check = new InteropHelper();
            try
            {
                var success = check.LoadMfaLibrary();
                // A false result and any exception are handled the same way: the plug-in stays
                // silent rather than failing the host.
                if (!success) return;
            }
            catch (MfaApiFailure e)
            {
                return;
            }
            catch (Exception e)
            {
                return;
            }

            //Register the ViewModel to Screen page navigation with unique Registration ID, Samples for a new Settings Page:
            builder.RegisterType<IntelPtdPinEnrollmentPageViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .InstancePerLifetimeScope();

            //Register a new Home page Tile with the unique ID & Import the Tile in control structure, Point to the Settings Page 
            builder.RegisterType<HomeTileViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata(PTDPIN_TILE, parentId: "9C24CF2B-8C52-4483-9D7C-ECBFCE641705", order: 10)
                .OnActivating(p => p.Instance.Configure(PTDPIN_DISPLAY_NAME, PTDPIN_NAVIGATETOPAGEID, PTDPIN_ICON))
                .InstancePerLifetimeScope();

            //Register a new Child menu item with unique ID & Import the Item in control structure, Point to the Settings1 Page (Child menu item of Menu 1)
            builder.RegisterType<SideMenuSubItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata(PTDPIN_MENUID, parentId: "3BE4563F-C425-4509-9B19-645805DCE722", order: 10)
                .WithNavigationMetadata(PTDPIN_NAVIGATETOPAGEID)
                .OnActivating(p => p.Instance.Configure(PTDPIN_DISPLAY_NAME))
                .InstancePerLifetimeScope();

            //Register a new Authentication tile with unique ID & Import the new Authentication tile in control structure
            builder.RegisterType<AuthenticationTileViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata(PTDPIN_TILE, parentId: "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", order: 10)
                .WithCredentialTypesMetadata(CredentialTypes.Intel)
                .OnActivating(p => p.Instance.Configure(PTDPIN_DISPLAY_NAME, PTDPIN_ICON))
                .InstancePerLifetimeScope();

            // This view model has no tile ID or registration ID; it is matched only by the Intel
            // credential type and shows the sign-in view for that tile.
            builder.RegisterType<AuthViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .WithCredentialTypesMetadata(CredentialTypes.Intel)
                .InstancePerLifetimeScope();

            //Register a new Credential tile with unique ID & Import the Tile & View & ViewModel in control structure
            builder.RegisterType<CredentialTileViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata(PTDPIN_TILE, parentId: "4E05B933-90A5-42B5-AA08-8922A752973E", order: 10)
                .WithCredentialTypesMetadata(CredentialTypes.Intel)
                .WithNavigationMetadata(PTDPIN_NAVIGATETOPAGEID)
                .OnActivating(p => p.Instance.Configure(PTDPIN_DISPLAY_NAME, PTDPIN_ICON))
                .InstancePerLifetimeScope();

            // Lets Caliburn.Micro find the views in this assembly by convention; without it the
            // view models registered above would have no views.
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }

    }
}

/*
 * Drives a password prompt. The bound SecureString gates CanEnter and the validation rules. Enter
 * checks the password against the current user operation on a worker thread, then marks the user
 * authenticated and closes the screen after a short pause. Busy.Direct sets IsBusy through the
 * explicit IBusyManager methods while the check runs. Any exception from the check becomes a
 * validation error on Password.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security;
using System.Threading.Tasks;
using NorteNor.OBVIZA.Password.Properties;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;

namespace NorteNor.OBVIZA.Password {
	[Extension( "863EFDDD-803B-4D29-AC3E-81BEA7F2C796", "31183B31-37D0-4AFA-B581-FDAC3E3A239D" )]
	public class PasswordAuthenticationViewModel : ScreenWithValidation, IExtension, IBusyManager {
		private readonly IAuthenticationState authenticationState;
		private readonly IDPApiCore apiCore;
		private bool _isBusy;
		public bool IsBusy {
			get { return _isBusy; }
			private set {
				if( _isBusy == value )
					return;
				_isBusy = value;
				NotifyOfPropertyChange( nameof( IsBusy ) );
			}
		}
		private bool _isAuthenticated;
		public bool IsAuthenticated {
			get { return _isAuthenticated; }
			private set {
				if( _isAuthenticated == value )
					return;
				_isAuthenticated = value;
				NotifyOfPropertyChange( nameof( IsAuthenticated ) );
			}
		}
		private string _description;
		public string Description {
			get { return _description; }
			set {
				if( _description == value )
					return;
				_description = value;
				NotifyOfPropertyChange( nameof( Description ) );
			}
		}
		private SecureString _password;
		[Required( ErrorMessageResourceType = typeof( Properties.Resources ), ErrorMessageResourceName = nameof( Properties.Resources.Authentication_Validation_PasswordRequired ) )]
		public SecureString Password {
			get { return _password; }
			set {
				// Any new instance, even one with the same contents, raises CanEnter again and
				// clears existing errors, including a failed-match message from Enter.
				if( ReferenceEquals( _password, value ) )
					return;
				_password = value;
				NotifyOfPropertyChange( nameof( Password ) );
				NotifyOfPropertyChange( nameof( CanEnter ) );
				Validator.ResetAll();
			}
		}

		public PasswordAuthenticationViewModel( IAuthenticationState authenticationState, IDPApiCore apiCore ) {
			this.authenticationState = authenticationState;
			this.apiCore = apiCore;
		}

		public async void Enter() {
			// Stops at the Required rule, so a null password never reaches the match call.
			if( !Validator.ValidateAll() ) 
				return;

			try {
				using( Busy.Direct( this ) ) {
					// Runs on a worker thread, and an exception from it comes back through the
					// await. A failed cast to IIntelUserOperationCore is shown the same way as a
					// failed match.
					await Task.Run( () => ( (IIntelUserOperationCore)authenticationState.UserOperation ).MatchPassword( Password ) );
				}
				IsAuthenticated = true;
				// Waits 500 ms after IsAuthenticated turns true, then closes only if the screen is
				// still active.
				await Task.Delay( 500 );
				if( IsActive )
					TryClose();
			}
			catch( Exception e ) {
				Validator.SetError( ExceptionFormatter.GetDisplayMessage( e, null ), nameof( Password ) );
			}
		}
		public bool CanEnter {
			get { return Password != null && Password.Length > 0; }
		}

		public void Cancel() {
			TryClose();
		}

		void IBusyManager.Block() { IsBusy = true; }
		void IBusyManager.Unblock() { IsBusy = false; }
	}
}

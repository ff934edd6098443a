namespace NorteNor.OBVIZA
{
    using System.Linq;
    using System.Threading.Tasks;
    using NorteNor.Interop;
    using NorteNor.OBVIZA.Properties;

    /// <summary>
    /// Lets a page open only after the signed-in user has verified a credential of their session
    /// policy (or, configured with false, of their logon policy), asking for it when none is verified.
    /// </summary>
    public class CurrentUserAuthenticationGuard : INavigationExtension
    {
        private readonly IApplicationContext applicationContext;
        private readonly IAuthenticationManager authenticationManager;
        private bool isSessionPolicy;

        public CurrentUserAuthenticationGuard(IApplicationContext applicationContext, IAuthenticationManager authenticationManager)
        {
            this.applicationContext = applicationContext;
            this.authenticationManager = authenticationManager;
        }

        public void Configure(bool isSessionPolicy)
        {
            this.isSessionPolicy = isSessionPolicy;
        }

        public Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            var userOperation = applicationContext.UserOperation;
            var policy = isSessionPolicy ? userOperation.GetSessionPolicy() : userOperation.GetLogOnPolicy();
            if (userOperation.VerifiedCredentials != 0 && policy.Any(p => userOperation.VerifiedCredentials.HasFlag(p)))
            {
                return Task.FromResult(true);
            }

            return authenticationManager.AuthenticateAsync(userOperation, policy, new AuthenticationOptions
            {
                Title = Resources.CurrentUserAuthenticationGuard_Text_Title,
                Description = Resources.CurrentUserAuthenticationGuard_Text_Description,
            });
        }
    }
}

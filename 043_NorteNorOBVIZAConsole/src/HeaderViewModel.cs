using Caliburn.Micro;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>The strip above the pages: it shows whether a change waits for a restart.</summary>
    public class HeaderViewModel : Screen
    {
        public HeaderViewModel(IApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public IApplicationContext ApplicationContext { get; }
    }
}

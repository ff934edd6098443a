namespace NorteNor.Interop
{
    public interface IInitializable
    {
        bool IsInitialized { get; }
        void Initialize();
    }

    public static class InitializableExtensions
    {
        public static void EnsureInitialized(this IInitializable initializable)
        {
            if (!initializable.IsInitialized)
                initializable.Initialize();
        }
    }
}

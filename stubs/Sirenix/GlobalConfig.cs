// Stand-in for Odin's Sirenix.Utilities: GlobalConfig<T>.Instance is the one settings object of its kind.
namespace Sirenix.Utilities
{
    public class GlobalConfig<T> where T : GlobalConfig<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}

// Stand-in for the platform SDK: the registration of handlers for the platform's replies.
namespace Steamworks
{
    /// <summary>
    /// With no platform client no reply comes, so a registered handler is never called.
    /// </summary>
    public class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private Callback()
        {
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>();
        }

        public void Unregister()
        {
        }
    }
}

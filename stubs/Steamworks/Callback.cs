// Stand-in for the platform SDK: the registration of handlers for the platform's replies.
using System.Collections.Generic;

namespace Steamworks
{
    public class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> Registered = new List<Callback<T>>();

        private readonly DispatchDelegate handler;

        private Callback(DispatchDelegate handler)
        {
            this.handler = handler;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            Registered.Add(callback);
            return callback;
        }

        public void Unregister()
        {
            Registered.Remove(this);
        }

        /// <summary>
        /// Calls every registered handler with the reply.
        /// </summary>
        internal static void Dispatch(T param)
        {
            foreach (Callback<T> callback in Registered.ToArray())
            {
                callback.handler(param);
            }
        }
    }
}

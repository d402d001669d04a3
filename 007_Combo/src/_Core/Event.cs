namespace _Core
{
    /// <summary>
    /// Base of every event and command; EventSystem files handlers by their parameter type.
    /// </summary>
    public abstract class Event
    {
    }

    public abstract class Event<T> : Event where T : Event<T>, new()
    {
        /// <summary>
        /// Dispatches to every registered handler of T; no argument sends a new, empty T.
        /// </summary>
        public static void Invoke(T evt = null)
        {
            EventSystem.Invoke(evt ?? new T());
        }
    }
}

using System.Linq;
using System.Windows;

namespace DorbeLix.Interop
{
    /// <summary>
    /// Listening for change events for the current language on the EvmeNexManager class.
    /// </summary>
    internal class LanguageChangedEventManager : WeakEventManager
    {
        #region Singleton       
        public static LanguageChangedEventManager CurrentManager
        {
            get
            {
                // WeakEventManager keeps one manager per type; it is created and registered the
                // first time it is needed.
                var manager_type = typeof(LanguageChangedEventManager);
                LanguageChangedEventManager manager =
                    (LanguageChangedEventManager)GetCurrentManager(manager_type);

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new LanguageChangedEventManager();
                    SetCurrentManager(manager_type, manager);
                }

                return manager;
            }
        }

        // Private to prevent direct instantiation.
        private LanguageChangedEventManager() { }
        #endregion

        // Add the specified listener with an optional source.
        // Call this from client code instead of AddHandler or AddListener.
        public static void AddListener(object source, IWeakEventListener listener)
        {
            // The source is null because the event is static, so all listeners share one source.
            CurrentManager.ProtectedAddListener(source, listener);
        }

        // Remove the specified listener with an optional source.
        // Call this from client code instead of RemoveHandler or RemoveListener.
        public static void RemoveListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        // Start listening for the event we are interested in.
        protected override void StartListening(object source)
        {
            // WPF calls this when the first listener is added and StopListening when the last one
            // is removed.
            EvmeNexManager.LanguageChanged += DeliverEvent;
        }

        // Stop listening for the event we are interested in.
        protected override void StopListening(object source)
        {
            EvmeNexManager.LanguageChanged -= DeliverEvent;
        }
    }
}

/*
 * Raises PropertyChanged for derived bindable classes and passes
 * DorbeLix.EvmeNexManager.LanguageChanged on to each instance that is still alive. The constructor
 * adds a per-instance handler to that static event, and the finalizer removes the same stored
 * delegate. NotifyChange reuses one event-args object per property name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MediaSync.Classes
{
    /// <summary>
    /// Base for bindable classes. Every instance subscribes to language switches when constructed,
    /// through a handler that holds the instance only weakly, so the static event keeps no
    /// dropped instance alive.
    /// </summary>
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged
    {
        /// <summary>
        /// Derived classes supply the reaction to a language switch; it runs only while the weak
        /// reference can still reach the instance.
        /// </summary>
        protected abstract void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kept in a field so the finalizer can remove the exact delegate instance that the
        /// constructor added.
        /// </summary>
        private readonly EventHandler m_languageChangedHandler;

        public PropertyChangedNotifier()
        {
            WeakReference<PropertyChangedNotifier> weakThis = new WeakReference<PropertyChangedNotifier>(this);
            m_languageChangedHandler = (sender, e) =>
            {
                PropertyChangedNotifier notifier;
                if (weakThis.TryGetTarget(out notifier)) notifier.On_EvmeNexManager_LanguageChanged(sender, e);
            };
            DorbeLix.EvmeNexManager.LanguageChanged += m_languageChangedHandler;
        }
        ~PropertyChangedNotifier()
        {
            DorbeLix.EvmeNexManager.LanguageChanged -= m_languageChangedHandler;
        }
		private readonly System.Collections.Generic.Dictionary<String, PropertyChangedEventArgs> _argsCache = new System.Collections.Generic.Dictionary<String, PropertyChangedEventArgs>();
        /// <summary>
        /// For example, two calls with "Title" create one PropertyChangedEventArgs on the first
        /// call and raise that cached object both times.
        /// </summary>
        protected virtual void NotifyChange(String propertyName)
        {
            if (_argsCache != null)
            {
                if (!_argsCache.ContainsKey(propertyName))
                {
                    _argsCache[propertyName] = new PropertyChangedEventArgs(propertyName);
                }
                NotifyChange(_argsCache[propertyName]);
            }
        }
        private void NotifyChange(PropertyChangedEventArgs e)
        {
            // With no subscribers the event field is null, and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public bool IsInDebugMode { get { return false; } }
        public bool IsDesignTime { get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()); } }
        /// <summary>
        /// IsInDebugMode always returns false, so this always yields Collapsed.
        /// </summary>
        public System.Windows.Visibility VisibleInDebugVersion { get { if (IsInDebugMode) { return System.Windows.Visibility.Visible; } return System.Windows.Visibility.Collapsed; } }
    }
}

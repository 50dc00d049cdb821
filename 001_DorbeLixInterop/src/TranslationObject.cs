/*
 * Keeps one dependency property of one WPF element showing the translation for a key. The
 * constructor holds the target and property only through weak references, subscribes weakly to
 * language changes, and registers with TranslationObjectManager, whose list keeps the object
 * referenced until Dispose or the periodic cleanup removes it. On a language change or a parameter
 * update, updateTranslation looks up the key again, replaces each placeholder with its value and
 * writes the result to the target.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace DorbeLix.Interop
{
    public class TranslationObject : IWeakEventListener, IDisposable
    {
        /// <summary>
        /// Maps placeholder text to the value that replaces it in the translation; a later update
        /// for the same name overwrites the earlier value.
        /// </summary>
        Dictionary<string, object> parameter = new Dictionary<string, object>();
        string key;
        string def;
        /// <summary>
        /// The element is held weakly so that this object alone does not keep it from being
        /// collected.
        /// </summary>
        WeakReference weakTarget;
        WeakReference weakProperty;

        public TranslationObject(string Key, string Default, DependencyObject target, DependencyProperty property)
        {
            key = Key;
            def = Default;
            if (target != null)
                weakTarget = new WeakReference(target);
            if (property != null) 
                weakProperty = new WeakReference(property);

            // register the weak event
            LanguageChangedEventManager.AddListener(null, this);
            // Registration lets _ParameterProxy find this object by key and target, and the
            // manager's list is what keeps an unreturned instance referenced.
            TranslationObjectManager.Instance.registerTranslationObject(this);
        }

        ~TranslationObject()
        {
            // Passing false means the finalizer neither removes the weak listener nor unregisters
            // from the manager.
            Dispose(false);
        }

        public bool IsTargetValid
        {
            get
            {
                // Both references must still be alive, and the manager's cleanup timer removes
                // objects for which this is false.
                var target = weakTarget != null ? weakTarget.Target as DependencyObject : null;
                var property = weakProperty != null ? weakProperty.Target as DependencyProperty : null;
                return target != null && property != null;
            }
        }

        public string Default
        {
            get
            {
                return def;
            }
        }
        public string Key
        {
            get
            {
                return key;
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // unregister the weak event
                LanguageChangedEventManager.RemoveListener(null, this);
                TranslationObjectManager.Instance.unregisterTranslationObject(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return Lang._(Key, Default);
        }

        private void updateTranslation()
        {
            var target = weakTarget != null ? weakTarget.Target as DependencyObject : null;
            var property = weakProperty != null ? weakProperty.Target as DependencyProperty : null;
            // If either reference has been collected there is nothing to update, so the call does
            // nothing.
            if (target == null || property == null)
                return;

            var value = Lang._(Key, Default);

            // Do the string replacement for parameterized translations.
            foreach (var pair in parameter)
            {
                // Example: with parameter {count} set to 3 and the translation "Found {count}
                // files", value becomes "Found 3 files"; a null value inserts the text null.
                if (pair.Value == null)
                    value = value.Replace(pair.Key, "null");
                else
                    value = value.Replace(pair.Key, pair.Value.ToString());
            }

            // WPF doesn't really support forced rebinding, so the value is first set
            // to something else to force a rebind.
            target.SetValue(property, "");
            target.SetValue(property, value);
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only language-change events cause a refresh, and returning false for any other
            // manager reports the event as not handled.
            if (managerType == typeof(LanguageChangedEventManager))
            {
                updateTranslation();
                return true;
            }
            
            return false;
        }

        internal DependencyObject Target
        {
            get
            {
                // Returns null when no target was given or it has been collected;
                // updateParameterizedTranslation compares this against a Panel child.
                if (weakTarget != null && weakTarget.IsAlive)
                    return (DependencyObject)weakTarget.Target;
                else
                    return null;
            }
        }
        /// <summary>
        /// Storing the value and then rewriting the target right away makes each proxy change
        /// visible at once.
        /// </summary>
        internal void updateParameter(string name, object value)
        {
            parameter[name] = value;
            updateTranslation();
        }
    }
}

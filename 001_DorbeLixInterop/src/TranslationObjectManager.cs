using System;
using System.Collections.Generic;
using System.Windows;

namespace DorbeLix.Interop
{
    /// <summary>
    /// Holds every live TranslationObject so that parameter updates can find them by key and
    /// target.
    /// </summary>
    internal class TranslationObjectManager
    {
        #region Singleton
        
        static TranslationObjectManager _instance;
        /// <summary>
        /// The lazy creation is not locked, so the first access is meant to come from one thread.
        /// </summary>
        internal static TranslationObjectManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslationObjectManager();
                }
                return _instance;
            }
        }

        #endregion

        System.Threading.Timer cleanupTimer;

        List<TranslationObject> translationObjects = new List<TranslationObject>();

        TranslationObjectManager()
        {
            // Runs on a thread-pool thread every 30 seconds, after a first wait of 30 seconds, so
            // every use of the list takes the lock.
            cleanupTimer = new System.Threading.Timer(onCleanupTimer, null, 30000, 30000);            
        }

        /// <summary>
        /// Update the value of the parameter in the TranslationObject.
        /// </summary>
        /// <param name="target">The target element that is controlled by the TranslationObject, or null for unknown target.</param>
        /// <param name="key">The key of the translation object that maybe requires updating.</param>
        /// <param name="name">The name of the parameter that may require updating.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>True if the translation object was updated, false if it was not found.</returns>
        internal bool updateParameterizedTranslation(DependencyObject target, string key, string name, object value)
        {
            // A blank key or placeholder name is ignored.
            if (String.IsNullOrWhiteSpace(key) || String.IsNullOrWhiteSpace(name))
                return false;

            lock (translationObjects)
            {
                foreach (var to in translationObjects)
                {
                    // Only the first match is updated, then the search stops.
                    if (target == null || to.Target == target)
                    {
                        if (to.Key.Equals(key))
                        {
                            to.updateParameter(name, value);
                            return true;
                        }
                    }
                }
                return false;
            }           
        }

        /// <summary>
        /// Cleanup of translation objects whose target or property is no longer alive.
        /// </summary>
        private void onCleanupTimer(Object state)
        {
            lock (translationObjects)
            {
                // The loop runs backwards so RemoveAt does not shift entries that have not been
                // checked yet.
                for (int i = translationObjects.Count - 1; i >= 0; i--) {
                    if (!translationObjects[i].IsTargetValid)
                    {
                        translationObjects.RemoveAt(i);
                    }                
                }
            }           
        }

        internal void registerTranslationObject(TranslationObject translationObject)
        {
            lock (translationObjects)
            {
                translationObjects.Add(translationObject);
            }
        }

        internal void unregisterTranslationObject(TranslationObject translationObject)
        {
            lock (translationObjects)
            {
                translationObjects.Remove(translationObject);
            }
        }
    }
}

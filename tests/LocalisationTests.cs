/*
 * Checks how switching EvmeNexManager.CurrentLanguage behaves: each switch raises LanguageChanged
 * once, MediaSync ships exactly two language files with their native names, and an empty ID is
 * refused while the current language is kept.
 */
using System;
using DorbeLix;
using DorbeLix.Interop;
using LangID2.Interop;
using MediaSync.Shared;
using Xunit;

namespace MediaSync.Tests
{
    public class LocalisationTests : TestEnvironment
    {
        [Fact]
        public void SwitchingToGermanGivesGermanTextsAndDefaultsForUnknownKeys()
        {
            int changes = 0;
            // Counting the raises lets the assert tell one event from none or a repeat; finally
            // removes the handler so later language switches cannot reach this closure.
            EventHandler onChanged = (s, e) => changes++;
            EvmeNexManager.LanguageChanged += onChanged;
            try
            {
                EvmeNexManager.CurrentLanguage = new LanguageID("de-de");
                Assert.Equal(1, changes);
                Assert.Equal("Beenden", Lang._("MediaSyncTray.NotifyIcon.ContextMenu.Exit", "Exit"));
                Assert.Equal("Not translated", Lang._("MediaSync.Tests.NoSuchKey", "Not translated"));

                EvmeNexManager.CurrentLanguage = new LanguageID("en-us");
                Assert.Equal("Exit", Lang._("MediaSyncTray.NotifyIcon.ContextMenu.Exit", "Exit"));
            }
            finally
            {
                EvmeNexManager.LanguageChanged -= onChanged;
            }
        }

        [Fact]
        public void ShippedLanguagesAreListedWithTheirNativeNames()
        {
            Assert.Equal(2, EvmeNexManager.GetLanguageCount("MediaSync"));
            for (int i = 0; i < 2; i++)
            {
                LanguageFile file = EvmeNexManager.GetLanguageFile("MediaSync", i);
                Assert.Equal(EvmeNexManager.GetLanguage("MediaSync", i), file.LanguageID);
                // With exactly two files, any ID other than de-de must be the English one.
                Assert.Equal(file.LanguageID.FullID == "de-de" ? "Deutsch" : "English", file.NativeName);
            }
            Assert.NotEqual(EvmeNexManager.GetLanguage("MediaSync", 0), EvmeNexManager.GetLanguage("MediaSync", 1));
        }

        [Fact]
        public void AnEmptyLanguageIdIsRefused()
        {
            EvmeNexManager.CurrentLanguage = new LanguageID("de-de");
            // Assert.Throws matches the exact type Exception, not a subclass; de-de must still be
            // current after the refusal.
            Assert.Throws<Exception>(() => EvmeNexManager.CurrentLanguage = new LanguageID(""));
            Assert.Equal("de-de", EvmeNexManager.CurrentLanguage.FullID);
        }
    }
}

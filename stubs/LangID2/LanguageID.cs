// Stand-in for the maker's language-id library LangID2, which can't be had: the members the
// product calls, written from those callers.
using System;
using System.Globalization;

namespace LangID2.Interop
{
    /// <summary>A language id such as "en-us", kept lower-case; equal when the ids are.</summary>
    public class LanguageID
    {
        public LanguageID(string sLanguageID)
        {
            FullID = (sLanguageID ?? "").ToLowerInvariant();
        }

        public string FullID { get; private set; }

        /// <summary>The user interface language of the system, "" when it names none.</summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }

        public override bool Equals(object obj)
        {
            return obj is LanguageID other && other.FullID == FullID;
        }

        public override int GetHashCode()
        {
            return FullID.GetHashCode();
        }

        public override string ToString()
        {
            return FullID;
        }
    }
}

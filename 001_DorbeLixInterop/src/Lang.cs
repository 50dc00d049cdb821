/*
 * _ returns a one-off translation through EvmeNexManager, while _to creates a TranslationObject
 * that re-sets the target property on each language change.
 */
using LangID2.Interop;
using System.Windows;

namespace DorbeLix.Interop
{
    public class Lang
    {
        public static string _(string sID, string sDefault)
        {
            return EvmeNexManager.GetLocalString(sID, sDefault);
        }

        public static TranslationObject _to(string sID, string sDefault, DependencyObject target, DependencyProperty property)
        {
            return new TranslationObject(sID, sDefault, target, property);
        }
    }
}

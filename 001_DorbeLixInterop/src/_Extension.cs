/*
 * XAML markup extension that supplies the translated text for a key, with a default. ProvideValue
 * returns the current translation. For a dependency property on a dependency object outside design
 * mode, it also creates a TranslationObject so later language changes update the property. Design
 * mode gets the Default text, and a target that is not a DependencyObject throws.
 */
using LangID2.Interop;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DorbeLix.Interop
{
    public class _Extension : MarkupExtension
    {
        
        [ConstructorArgument("key")]
        public string Key { get; set; }

        [ConstructorArgument("default")]
        public string Default { get; set; }


        public _Extension() { construct("", ""); }
        public _Extension(string Key, string Default) { construct(Key, Default); }

        private void construct(string Key, string Default)
        {
            this.Key = Key;
            this.Default = Default;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            if (target != null)
            {
                // Targets of this WPF type name get a plain string, with no TranslationObject
                // tracking them.
                if (target.TargetObject.GetType().FullName == "System.Windows.SharedDp")
                {
                    return Lang._(Key, Default);
                }
                if (target.TargetObject is DependencyObject targetObject)
                {
                    if (!(target.TargetProperty is DependencyProperty targetProperty))
                        throw new NotSupportedException(String.Format("some of the properties are not valid for the translation MarkupExtension property: {0}", target.TargetProperty));
                    // Designer previews show Default without calling the native library.
                    if (!DesignerProperties.GetIsInDesignMode(targetObject))
                    {
                        // The object is not returned here, because TranslationObjectManager's list
                        // keeps it referenced.
                        var translationObject = new TranslationObject(Key, Default, targetObject, targetProperty);
                        return Lang._(Key, Default);
                    } else
                        return Default;
                }
                throw new NotSupportedException(String.Format("some of the properties are not valid for the translation MarkupExtension property: {0}", target.TargetObject));
            } else
                return null;
        }
    }
}

using DorbeLix.Interop;
using System.Windows;
using System.Windows.Controls;

namespace DorbeLix.Interop
{
    /// <summary>
    /// Invisible element that passes a bound placeholder value into a sibling's translation. Key
    /// picks the translation, Placeholder is the text to replace, and Value is what goes in its
    /// place.
    /// </summary>
    public class _ParameterProxy : FrameworkElement
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(@"Key", typeof(string), typeof(_ParameterProxy), new PropertyMetadata(null));

        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            // XAML bindings set the value directly without calling this setter, so the Placeholder
            // and Value properties also hook their change callback. Key has no callback, so a
            // bound Key does not trigger an update.
            set
            {
                SetValue(KeyProperty, value);
                updateTranslation();
            }
        }

        // This property should be bound from XAML using normal binding.
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register(@"Placeholder", typeof(string), typeof(_ParameterProxy), new PropertyMetadata(null, OnUpdateTranslation));

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set
            {
                SetValue(PlaceholderProperty, value);
                updateTranslation();
            }
        }

        // This property should be bound from XAML using normal binding.
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(@"Value", typeof(object), typeof(_ParameterProxy), new PropertyMetadata(0, OnUpdateTranslation));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                updateTranslation();
            }
        }

        private static void OnUpdateTranslation(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var proxy = (_ParameterProxy)d;
            proxy.updateTranslation();
        }

        private void updateTranslation()
        {
            // Trigger a rebind for any TranslationObjects that are using this proxy. 
            // Panels are the one where children share a DataContext (i.e. also the parent object)

            DependencyObject parent = this.Parent;
            // Only siblings in a Panel are searched; the first sibling whose translation object
            // has this Key takes the value.
            if (parent is Panel)
            {
                // Traverse all the children, this is somewhat inefficent, but in a typical
                // XAML user interface tree it's not that important to bother. 

                Panel container = (Panel)parent;
                foreach (UIElement control in container.Children)
                {
                    if (TranslationObjectManager.Instance.updateParameterizedTranslation(control, Key, Placeholder, Value))
                        break;

                }
            }
            else {

                // The Parent wasn't a container so we cannot know what the target object is, so
                // just use the Key with a null Target.
                TranslationObjectManager.Instance.updateParameterizedTranslation(null, Key, Placeholder, Value);
            }
        }
    }
}

/*
 * Label-based breadcrumb step with two dependency properties: StepNumber (any object, default
 * null) and IsActive (bool, default false). Each has a change callback that writes the new value
 * back through SetCurrentValue.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MediaSync.Controls
{
    public class BreadCrumbItem : Label
    {
        public static readonly DependencyProperty StepNumberProperty = DependencyProperty.Register("StepNumber", typeof(object), typeof(BreadCrumbItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnStepNumberChanged)));

        public object StepNumber
        {
            get { return GetValue(StepNumberProperty); }
            set { SetValue(StepNumberProperty, value); }
        }
        [Category("Layout"), Description("Gets or sets the step number.")]
        public static void OnStepNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF passes the instance whose StepNumber changed, which is a BreadCrumbItem because
            // the property is registered on that type.
            BreadCrumbItem sender = d as BreadCrumbItem;
            // SetCurrentValue keeps a binding or style as the value's source; the value just
            // stored is no change, so WPF raises no further callback and this does not recurse.
            sender.SetCurrentValue(StepNumberProperty, e.NewValue);
        }

        /// <summary>
        /// The default is false, and OnIsActiveChanged runs only when the effective value actually
        /// differs from the previous one.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(false, new PropertyChangedCallback(OnIsActiveChanged)));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        [Category("Layout"), Description("Gets or sets the current activation state and changes the controls styles.")]
        public static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumbItem sender = d as BreadCrumbItem;
            // Unboxes the new value and stores it as the current value, in the same way as the
            // StepNumber callback.
            sender.SetCurrentValue(IsActiveProperty, (bool)e.NewValue);
        }
    }
}

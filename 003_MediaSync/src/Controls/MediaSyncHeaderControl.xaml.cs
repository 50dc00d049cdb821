using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;
using MediaSync.Shared;

namespace MediaSync.Controls
{
    /// <summary>
    /// Interaction logic for MediaSyncHeaderControl.xaml
    /// </summary>
    public partial class MediaSyncHeaderControl : System.Windows.Controls.UserControl
    {
        public MediaSyncHeaderControl()
        {
            InitializeComponent();
        }

        #region properties
        /// <summary>
        /// Typed object so the label can show any content, not only a string. Bindings default to
        /// TwoWay, so a read-only source property needs Mode=OneWay.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", // name of the property
            typeof(object), // type of property
            typeof(MediaSyncHeaderControl), // type of owner
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTitleChanged
            )
        );

        [Category("Appearance")]
        [Description("Gets or sets the content string.")]
        public object Title
        {
            get
            {
                return GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Writes back the value the property already holds, as a current value that keeps a
        /// binding. WPF raises no further change callback for an equal value.
        /// </summary>
        public static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaSyncHeaderControl control = (MediaSyncHeaderControl)d;
            control.SetCurrentValue(TitleProperty, e.NewValue);
        }
        #endregion properties
    }
}

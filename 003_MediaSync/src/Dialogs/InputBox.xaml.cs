/*
 * Code-behind for a modal text-entry dialog: Text reads and writes the inner text box, and the OK
 * and abort buttons set DialogResult to true or false and close the window, so a caller that
 * opened it with ShowDialog gets that result back and then reads Text. Five dependency properties
 * (header, headline text and three styles) let a caller or a style set content and appearance.
 * Each is registered with BindsTwoWayByDefault and a change callback that writes the new value
 * back as a current value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MediaSync.Dialogs
{
    /// <summary>
    /// Interaction logic for InputBox.xaml
    /// </summary>
    public partial class InputBox : Common.AshWindowBase
    {
        public InputBox()
        {
            InitializeComponent();
          
            // Asks for keyboard focus on the text box so typing goes to it without a click first.
            inputTextBox.Focus();
        }

        /// <summary>
        /// Reads straight from the control, so after the dialog closes it still returns what the
        /// user typed; setting it before showing pre-fills the box.
        /// </summary>
        public string Text
        {
            get { return inputTextBox.Text; }
            set { inputTextBox.Text = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is valid only when the window was opened with ShowDialog; WPF
            // throws InvalidOperationException otherwise.
            DialogResult = true;
            this.Close();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns false, which the caller must treat as cancel whatever Text
            // holds.
            DialogResult = false;
            this.Close();
        }


        /// <summary>
        /// Typed as object so the header can be a string or any element; it defaults to null, and a
        /// binding with no explicit Mode is two-way.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
                      DependencyProperty.Register("Header",
                      typeof(object),
                      typeof(InputBox),
                      new FrameworkPropertyMetadata(
                      null,
                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                      new PropertyChangedCallback(OnHeaderChanged)));


        [Description("Gets or sets the header element of the window.")]
        [Category("Appearance")]
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// The cast holds because the property is registered with InputBox as its owner type.
        /// </summary>
        public static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBox view = (InputBox)d;
            // Setting the value it already holds raises no further change, so this does not
            // recurse; as a current value it keeps a style or binding in place.
            view.SetCurrentValue(HeaderProperty, e.NewValue);
        }

        /// <summary>
        /// Same pattern as Header: object-typed, null by default, two-way by default, and
        /// re-applied as a current value in its callback.
        /// </summary>
        public static readonly DependencyProperty HeadlineTextProperty =
                    DependencyProperty.Register("HeadlineText",
                    typeof(object),
                    typeof(InputBox),
                    new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnHeadlineTextChanged)));


        [Category("Appearance")]
        [Description("Gets or sets the text of the headline textblock.")]
        public object HeadlineText
        {
            get { return GetValue(HeadlineTextProperty); }
            set { SetValue(HeadlineTextProperty, value); }
        }

        public static void OnHeadlineTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBox view = (InputBox)d;
            view.SetCurrentValue(HeadlineTextProperty, e.NewValue);
        }

        /// <summary>
        /// Style for the headline text block, registered with the same two-way default and callback
        /// pattern.
        /// </summary>
        public static readonly DependencyProperty HeadlineTextBlockStyleProperty =
                   DependencyProperty.Register("HeadlineTextBlockStyle",
                   typeof(Style),
                   typeof(InputBox),
                   new FrameworkPropertyMetadata(
                   null,
                   FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   new PropertyChangedCallback(OnHeadlineTextBlockStyleChanged)));
        
        [Category("Layout")]
        [Description("Gets or sets the style of the headline textblock.")]
        public Style HeadlineTextBlockStyle
        {
            get { return (Style)GetValue(HeadlineTextBlockStyleProperty); }
            set { SetValue(HeadlineTextBlockStyleProperty, value); }
        }
        
        /// <summary>
        /// Casting e.NewValue to Style passes null through, so clearing the property leaves a null
        /// current value instead of throwing.
        /// </summary>
        public static void OnHeadlineTextBlockStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBox view       = (InputBox)d;
            view.SetCurrentValue(HeadlineTextBlockStyleProperty, (Style)e.NewValue);
        }
        
        /// <summary>
        /// Style for the input text box, registered exactly like the headline style.
        /// </summary>
        public static readonly DependencyProperty InputTextBoxStyleProperty =
                   DependencyProperty.Register("InputTextBoxStyle",
                   typeof(Style),
                   typeof(InputBox),
                   new FrameworkPropertyMetadata(
                   null,
                   FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   new PropertyChangedCallback(OnInputTextBoxStyleChanged)));


        [Description("Gets or sets the style of the input textbox.")]
        [Category("Layout")]
        public Style InputTextBoxStyle
        {
            get { return (Style)GetValue(InputTextBoxStyleProperty); }
            set { SetValue(InputTextBoxStyleProperty, value); }
        }


        public static void OnInputTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBox view = (InputBox)d;
            view.SetCurrentValue(InputTextBoxStyleProperty, (Style)e.NewValue);
        }
        
        /// <summary>
        /// Style for the grid around the two buttons, with the same registration and callback
        /// pattern as the other style properties.
        /// </summary>
        public static readonly DependencyProperty ButtonGridStyleProperty =
                   DependencyProperty.Register("ButtonGridStyle",
                   typeof(Style),
                   typeof(InputBox),
                   new FrameworkPropertyMetadata(
                   null,
                   FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   new PropertyChangedCallback(OnButtonGridStyleChanged)));


        [Category("Layout")]
        [Description("Gets or sets the style of the grid arround the abort and ok button.")]
        public Style ButtonGridStyle
        {
            get { return (Style)GetValue(ButtonGridStyleProperty); }
            set { SetValue(ButtonGridStyleProperty, value); }
        }


        public static void OnButtonGridStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBox view = (InputBox)d;
            view.SetCurrentValue(ButtonGridStyleProperty, (Style)e.NewValue);
        }
    }
}

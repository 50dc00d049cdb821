/*
 * Shows a URI as a path in a text block beside an icon and an optional button. When trimming is
 * on, the path is shortened with an ellipsis in the middle so it fits the block's current width.
 * Each dependency property's change callback passes the new value to the matching CLR setter,
 * which applies it to a named child element and then rebuilds the text through
 * UpdateTextBlockContent. The URI itself lives on the icon element, not in the property store, and
 * only a URI change also refreshes the full-path tooltip. Trimming reads ActualWidth, so with
 * trimming on the text stays empty until layout gives the block a width and SizeChanged fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using MediaSync.Shared;
using System.Text.RegularExpressions;

namespace MediaSync.Controls
{
    /// <summary>
    /// Interaction logic for UriDisplayControl.xaml
    /// </summary>
    public partial class UriDisplayControl : UserControl
    {
        public UriDisplayControl()
        {
            InitializeComponent();
        }

        #region dependency properties
        /// <summary>
        /// The callback is the only route from bindings or styles to the icon, because the CLR
        /// setter below never writes this property.
        /// </summary>
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register(
            "Uri", // name of the property
            typeof(Peru.Uri), // type of property
            typeof(UriDisplayControl), // type of owner
            new PropertyMetadata(null, OnUriPropertyChanged)
        );

        [Description("Gets or sets the URI to be displayed.")]
        [Category("Appearance")]
        public Peru.Uri Uri
        {
            // Reads from the icon element, so a value set through the CLR setter is returned here
            // even though UriProperty never stored it.
            get
            {
                return UriIcon.Uri;
            }
            set
            {
                // Compares through the Peru.BaseObject type, so that type's equality decides the
                // early return; an equal value leaves the text and tooltip untouched.
                if ((Peru.BaseObject)UriIcon.Uri == (Peru.BaseObject)value) return;
                UriIcon.Uri = value;
                // Passes true because a new URI changes the full path in the tooltip, which resize
                // and style changes do not.
                UpdateTextBlockContent(true);
            }
        }

        public static void OnUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UriDisplayControl).Uri = (Peru.Uri)e.NewValue;
        }


        public static readonly DependencyProperty UriBorderStyleProperty = DependencyProperty.Register(
            "UriBorderStyle", // name of the property
            typeof(Style), // type of property
            typeof(UriDisplayControl), // type of owner
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnUriBorderStyleChanged
            )
        );

        public Style UriBorderStyle
        {
            get
            {
                return (Style)GetValue(UriBorderStyleProperty);
            }
            set
            {
                SetValue(UriBorderStyleProperty, value);
            }
        }

        [Category("Layout")]
        [Description("Gets or sets a border style around the URI and the icon (not the button).")]
        public static void OnUriBorderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UriDisplayControl control = (UriDisplayControl)d;
            // Writes the value back through the setter; SetValue with the value already stored
            // raises no further change, so this does not recurse.
            control.UriBorderStyle = (Style)e.NewValue;
        }



        /// <summary>
        /// Defaults to true, so a new control trims its text to the block width.
        /// </summary>
        public static readonly DependencyProperty TrimUriToWidthProperty = DependencyProperty.Register(
            "TrimUriToWidth", // name of the property
            typeof(bool), // type of property
            typeof(UriDisplayControl), // type of owner
            new PropertyMetadata(true, OnTrimUriToWidthPropertyChanged)
        );

        [Description("Gets or sets a value that indicates whether the displayed URI address will be trimmed to fit in the current width of the control.")]
        [Category("Appearance")]
        public bool TrimUriToWidth
        {
            get
            {
                return (bool)GetValue(UriDisplayControl.TrimUriToWidthProperty);
            }
            set
            {
                // The change callback re-enters this setter, and its second SetValue stores an
                // equal value, so WPF raises no further callback and the recursion stops.
                SetValue(UriDisplayControl.TrimUriToWidthProperty, value);
                // The tooltip is not refreshed because it shows the untrimmed path, which this
                // flag does not affect.
                UpdateTextBlockContent(false);
            }
        }

        public static void OnTrimUriToWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UriDisplayControl).TrimUriToWidth = (bool)e.NewValue;
        }



        public static readonly DependencyProperty ShowUriIconProperty = DependencyProperty.Register(
            "ShowUriIcon", // name of the property
            typeof(bool), // type of property
            typeof(UriDisplayControl), // type of owner
            new PropertyMetadata(true, OnShowUriIconPropertyChanged)
        );

        [Description("Gets or sets a value that indicates whether an icon for the current uri is displayed or not.")]
        [Category("Appearance")]
        public bool ShowUriIcon
        {
            get
            {
                return (bool)GetValue(UriDisplayControl.ShowUriIconProperty);
            }
            set
            {
                // The icon's actual visibility, not the stored property, counts as the current
                // state, so a request that matches what is shown returns before anything is
                // written.
                bool isShowing = (UriIcon.Visibility == Visibility.Visible);
                if (isShowing == value) return;
                SetValue(UriDisplayControl.ShowUriIconProperty, value);
                if (value) UriIcon.Visibility = Visibility.Visible;
                else UriIcon.Visibility = Visibility.Collapsed;
                UpdateTextBlockContent(false);
            }
        }

        public static void OnShowUriIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UriDisplayControl).ShowUriIcon = (bool)e.NewValue;
        }


        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register(
            "TextBlockStyle", // name of the property
            typeof(Style), // type of property
            typeof(UriDisplayControl), // type of owner
            new PropertyMetadata(null, OnTextBlockStylePropertyChanged)
        );

        [Category("Layout")]
        [Description("Gets or sets the style of the TextBlock to display the URI.")]
        public Style TextBlockStyle
        {
            get
            {
                return (Style)GetValue(UriDisplayControl.TextBlockStyleProperty); ;
            }
            set
            {
                SetValue(UriDisplayControl.TextBlockStyleProperty, value);
                // Applied to the text block directly, because trimming measures the text with that
                // block's font settings.
                UriTextBlock.Style = value;
                // A different font family or size changes the measured width of the same path, so
                // the text is trimmed again.
                UpdateTextBlockContent(false);
            }
        }


        public static void OnTextBlockStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UriDisplayControl).TextBlockStyle = (Style)e.NewValue;
        }

        /// <summary>
        /// Defaults to Collapsed, so the button stays hidden until a caller shows it.
        /// </summary>
        public static DependencyProperty ButtonVisibilityProperty = DependencyProperty.Register(
            "ButtonVisibility", // name of the property
            typeof(Visibility), // type of property
            typeof(UriDisplayControl), // type of owner
            new PropertyMetadata(Visibility.Collapsed, OnButtonVisibilityPropertyChanged)
        );


        [Category("Appearance")]
        [Description("Gets or sets the Visibility of the button beside the displayed URI.")]
        public Visibility ButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ButtonVisibilityProperty);
            }
            set
            {
                // As with the icon, the button's own visibility is the state checked, not the
                // stored property.
                if (UriSelectButton.Visibility == value) return;
                SetValue(ButtonVisibilityProperty, value);
                UriSelectButton.Visibility = value;
                UpdateTextBlockContent(false);
            }
        }


        public static void OnButtonVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UriDisplayControl).ButtonVisibility = (Visibility)e.NewValue;
        }


        public static DependencyProperty ButtonStyleProperty = DependencyProperty.Register(
            "ButtonStyle", // name of the property
            typeof(Style), // type of property
            typeof(UriDisplayControl), // type of owner
            new PropertyMetadata(null, OnButtonStylePropertyChanged)
        );

        [Category("Layout")]
        [Description("Gets or sets the style of the button beside the displayed URI.")]
        public Style ButtonStyle
        {
            get
            {
                return (Style)GetValue(ButtonStyleProperty);
            }
            set
            {
                SetValue(ButtonStyleProperty, value);
                UriSelectButton.Style = value;
                UpdateTextBlockContent(false);
            }
        }


        public static void OnButtonStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UriDisplayControl).ButtonStyle = (Style)e.NewValue;
        }

        #region events
        /// <summary>
        /// Raised only from the button's click handler below, with the button as the sender.
        /// </summary>
        public event RoutedEventHandler OnButtonClicked;

        #endregion events

        #endregion dependency properties


        #region event handling


        private void UriSelectButton_Click(object sender, RoutedEventArgs e)
        {
            if( null != OnButtonClicked ) OnButtonClicked( sender, e );
        }


        /// <summary>
        /// A resize changes ActualWidth, which the trimming depends on; the tooltip is left alone
        /// because it holds the untrimmed path.
        /// </summary>
        private void OnUriTextBlockSizeChanged( object sender, SizeChangedEventArgs e )
        {
            UpdateTextBlockContent( false );
        }


        #endregion event handling


        #region control logic
        /// <summary>
        /// Every caller except the Uri setter passes false, so the tooltip is rebuilt only when the
        /// URI changes.
        /// </summary>
        private void UpdateTextBlockContent( bool bUpdateTooltip = true )
        {
            string sUriTextBlock = AppHelper.uriToPath( Uri, true, true );
            if( TrimUriToWidth )
            {
                // Any exception from measuring or trimming is dropped and the untrimmed path is
                // shown. For example, a null path reaches Regex.IsMatch once the block has a
                // width, and that call throws.
                try
                {
                    sUriTextBlock = getPathTrimmedToTextBlockWidth( UriTextBlock, sUriTextBlock );
                }
                catch( Exception )
                {
                }
            }
            UriTextBlock.Text = sUriTextBlock;
            if( !bUpdateTooltip ) return;
            string sTooltip = AppHelper.uriToPath( Uri, false, false );
            // A null path becomes an empty tooltip.
            if( sTooltip == null ) sTooltip = "";
            UriDisplayGrid.ToolTip = sTooltip;
        }


        /// <summary>
        /// Replaces the middle folder segment with "..." and re-measures with the block's font,
        /// repeating until the text fits or only two segments remain. The result can therefore
        /// still be wider than the block.
        /// </summary>
        private static string getPathTrimmedToTextBlockWidth( TextBlock control, string sPath )
        {
            double maxWidth = control.ActualWidth;
            // Before layout, or while the block is collapsed, ActualWidth is 0 and an empty string
            // is returned; the next SizeChanged rebuilds the text.
            if( maxWidth <= 0.0 ) return "";

            string sPathTrimmed = sPath;
            char FolderDelimiter = getFolderDelimiter( sPath );
            FormattedText tbText = new FormattedText(
                sPathTrimmed,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                control.FontSize,
                Brushes.Black
            );
            double Width = tbText.Width;

            string sFolderDelim = FolderDelimiter.ToString();
            bool bEndsWithDelimiter = false;
            // A trailing delimiter would leave an empty last segment after Split, so it is removed
            // during trimming and put back at the end.
            if( sPathTrimmed.EndsWith( sFolderDelim ) )
            {
                sPathTrimmed = sPathTrimmed.Remove( sPathTrimmed.Length - 1 );
                bEndsWithDelimiter = true;
            }
            while( Width > maxWidth )
            {
                // 'Remove elipsis
                string[] aTrimmedPath = sPathTrimmed.Replace( "..." + sFolderDelim, "" ).Split( FolderDelimiter );
                // Index is floor(length / 2); 5 segments give index 2, the third segment.
                int iHalfTrimmedPath = (int)System.Math.Floor( (double)aTrimmedPath.Length / 2.0 );
                // Stops once two or fewer segments remain. With two, the half is 1 and length-1 is
                // 1; with three, length-1 is 2 and trimming goes on. So "C:\d.txt" is never
                // shortened further.
                if( iHalfTrimmedPath <= 1 && aTrimmedPath.Length - 1 <= 1 ) break;
                aTrimmedPath[ iHalfTrimmedPath ] = "...";
                sPathTrimmed = String.Join( sFolderDelim, aTrimmedPath );
                // modify "C:\path1\w\...\path2\..\filename\app.exe" to
                //        "C:\path1\...\path2\filename\app.exe"
                sPathTrimmed = sPathTrimmed.Replace( "..." + sFolderDelim + "...", "..." );

                // Measures with a delimiter appended, matching the trailing delimiter that may be
                // put back, so that case is not undercounted.
                tbText = new FormattedText(
                    sPathTrimmed + sFolderDelim,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface( control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch ),
                    control.FontSize,
                    Brushes.Black
                );
                Width = tbText.Width;
            }
            if( bEndsWithDelimiter )
            {
                sPathTrimmed += sFolderDelim;
            }
            return sPathTrimmed;
        }


        private static char getFolderDelimiter( string sPath )
        {
            char FolderDelimiter = '\\';
            if( !Regex.IsMatch( sPath, "^[a-z][a-z0-9+\\-\\.]+:/", RegexOptions.IgnoreCase ) )
            {
                string[] aCountDelimiter = sPath.Split( '/' );
                // Otherwise the more frequent delimiter wins. "C:\a\b" splits into 1 part on '/'
                // and 3 on '\', giving '\'. A tie, including a path with neither delimiter, gives
                // '/'.
                if( aCountDelimiter.Length >= sPath.Split( '\\' ).Length ) FolderDelimiter = '/';
            }
            else FolderDelimiter = '/';
            return FolderDelimiter;
        }


        #endregion control logic

    }
}

/*
 * Defines a WPF control that holds some content, with separate styles for an edit area and a
 * delete area, all exposed as dependency properties. Content and the two Style properties are
 * registered on this type, and each change callback writes the new value back through
 * SetCurrentValue. Clicks reaching the private handlers are raised again as the public OnEdit and
 * OnDelete events, so a parent can react without reaching into the control's parts.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;

namespace MediaSync.Controls
{
	public partial class FileExtensionButton
	{
		#region Dependency properties

		/// <summary>
		/// Content defaults to null and is not inherited by child elements. It binds one-way unless
		/// a binding asks for two-way.
		/// </summary>
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content",
			typeof(object), typeof(FileExtensionButton),
			new FrameworkPropertyMetadata
			{
				DefaultValue = null,
				Inherits = false,
				BindsTwoWayByDefault = false,
				PropertyChangedCallback = OnContentChanged
			});

		[Description("Gets or sets the button content (extension area).")]
		[Category("Layout")]
		public static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var btn = ((FileExtensionButton) d);
			btn.SetCurrentValue(ContentProperty, e.NewValue);
		}

		public object Content
		{
			get { return GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		/// <summary>
		/// Unlike Content, both style properties bind two-way by default. They set no DefaultValue,
		/// so they start as null.
		/// </summary>
		public static readonly DependencyProperty ExtensionEditButtonStyleProperty =
			DependencyProperty.Register("ExtensionEditButtonStyle", typeof(Style), typeof(FileExtensionButton),
				new FrameworkPropertyMetadata
				{
					Inherits = false,
					BindsTwoWayByDefault = true,
					PropertyChangedCallback = OnExtensionEditButtonStyleChanged
				});

		[Description("Gets or sets a style for the extension button (edit area).")]
		[Category("Layout")]
		public static void OnExtensionEditButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = ((FileExtensionButton) d);
			view.SetCurrentValue(ExtensionEditButtonStyleProperty, (Style) e.NewValue);
		}

		public Style ExtensionEditButtonStyle
		{
			get { return (Style) GetValue(ExtensionEditButtonStyleProperty); }
			set { SetValue(ExtensionEditButtonStyleProperty, value); }
		}

		public static readonly DependencyProperty ExtensionDeleteButtonStyleProperty =
			DependencyProperty.Register("ExtensionDeleteButtonStyle", typeof(Style), typeof(FileExtensionButton),
				new FrameworkPropertyMetadata
				{
					Inherits = false,
					BindsTwoWayByDefault = true,
					PropertyChangedCallback = OnExtensionDeleteButtonStyleChanged
				});

		[Description("Gets or sets a style for the extension button (delete area).")]
		[Category("Layout")]
		public static void OnExtensionDeleteButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = ((FileExtensionButton)d);
			view.SetCurrentValue(ExtensionDeleteButtonStyleProperty, (Style)e.NewValue);
		}

		public Style ExtensionDeleteButtonStyle
		{
			get { return (Style)GetValue(ExtensionDeleteButtonStyleProperty); }
			set { SetValue(ExtensionDeleteButtonStyleProperty, value); }
		}

		#endregion

		public FileExtensionButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Content is set after InitializeComponent, so the string argument replaces any content
		/// assigned during initialization.
		/// </summary>
		public FileExtensionButton(string initialContent)
		{
			InitializeComponent();
			Content = initialContent;
		}

		public event RoutedEventHandler OnEdit;
		public event RoutedEventHandler OnDelete;

		/// <summary>
		/// Raises the click again as OnEdit with the same sender and arguments, so subscribers
		/// receive the element that raised the click rather than this control. With no subscribers
		/// the click is dropped.
		/// </summary>
		private void OnEditClicked(object sender, RoutedEventArgs e)
		{
			if (OnEdit != null)
				OnEdit(sender, e);
		}

		/// <summary>
		/// Forwards the click to OnDelete in the same way as the edit handler.
		/// </summary>
		private void OnDeleteClicked(object sender, RoutedEventArgs e)
		{
			if (OnDelete != null)
				OnDelete(sender, e);
		}
	}
}

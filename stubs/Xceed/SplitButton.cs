// Stand-in for the WPF toolkit's SplitButton (Xceed.Wpf.Toolkit), which is not part of the build:
// the members MediaSync's XAML uses, written from that caller, in plain working form. A button
// showing Content raises Click; the arrow beside it opens DropDownContent in a popup.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Builds its whole look in code: a Button showing Content, whose click is marked handled and
    /// raised again as this control's bubbling Click, then a ▾ ToggleButton and a Popup holding
    /// DropDownContent, both bound two-way to IsOpen. Because Template is set as a local value in
    /// the constructor, a Style that sets Template has no effect on this stub, unlike the toolkit's
    /// control, whose template comes from its default style.
    /// </summary>
    public class SplitButton : ContentControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent", typeof(object), typeof(SplitButton));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(SplitButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SplitButton()
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentProperty, new TemplateBindingExtension(ContentProperty));
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => { e.Handled = true; RaiseEvent(new RoutedEventArgs(ClickEvent, this)); }));

            FrameworkElementFactory arrow = new FrameworkElementFactory(typeof(ToggleButton));
            arrow.SetValue(ContentProperty, "\u25BE");
            arrow.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });

            FrameworkElementFactory dropDown = new FrameworkElementFactory(typeof(ContentPresenter));
            dropDown.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DropDownContentProperty));
            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.AppendChild(dropDown);

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(button);
            panel.AppendChild(arrow);
            panel.AppendChild(popup);
            Template = new ControlTemplate(typeof(SplitButton)) { VisualTree = panel };
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }
}

/*
 * Converts a bool to a WPF Visibility for data bindings and back; passing the string "Inverted" as
 * converter parameter swaps which bool value shows the element, while a null or empty parameter
 * keeps the normal direction.
 */
using System;

using System.Windows.Data;

namespace MediaSync.Classes
{
	[ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
	public class InvertableBooleanToVisibilityConverter : IValueConverter
	{
		enum Parameters
		{
			Normal, Inverted
		}

		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			bool boolValue = (bool)value;
			Parameters direction = Parameters.Normal;
			// The parameter is parsed case-sensitively by Enum.Parse, so any text other than
			// "Normal" or "Inverted" throws.
			if( parameter != null && ((string)parameter).Length > 0 )
			{
				direction = (Parameters)Enum.Parse( typeof( Parameters ), (string)parameter );
			}
			if( direction == Parameters.Inverted )
			{
				return boolValue == false ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}
			else
			{
				// Normal direction: true gives Visible, false gives Collapsed rather than Hidden,
				// so the element also gives up its layout space.
				return boolValue == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			}
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			System.Windows.Visibility visibility = (System.Windows.Visibility)value;
			Parameters direction = Parameters.Normal;
			if( parameter != null && ((string)parameter).Length > 0 )
			{
				direction = (Parameters)Enum.Parse( typeof( Parameters ), (string)parameter );
			}
			// Hidden and Collapsed both count as not visible here.
			if( direction == Parameters.Inverted )
			{
				return visibility == System.Windows.Visibility.Visible ? false : true;
			}
			else
			{
				return visibility == System.Windows.Visibility.Visible ? true : false;
			}
		}
	}
}

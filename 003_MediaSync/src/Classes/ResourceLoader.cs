/*
 * Builds a BitmapImage for a file in the MediaSync assembly's Resources folder, e.g. "a.png"
 * becomes /MediaSync;component/Resources/a.png; a null or empty name gives null.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MediaSync.Classes
{
   public static class ResourceLoader
    {
      

        public static System.Windows.Media.ImageSource GetImage(string sFileName)
        {
            if (sFileName == null || sFileName.Length < 1)
                return null;

            return new BitmapImage(new Uri("/MediaSync;component/Resources/" + sFileName, UriKind.Relative));
        }

        
    }
}

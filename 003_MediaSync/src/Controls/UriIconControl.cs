/*
 * Shows a 16-pixel icon for a Peru.Uri. Whenever the Uri or the UsePeruFileSystemIcons property
 * changes, UpdateIcon picks an image and assigns it to the inherited Source. With file-system
 * icons switched on and outside the designer, it first asks AppHelper for the real icon of an
 * existing file or folder. If that check, the load or the result fails, it falls back to a bundled
 * folder or device picture loaded from the application's Resources folder. A null Uri clears the
 * image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Peru;

namespace MediaSync.Controls
{
    public class UriIconControl : System.Windows.Controls.Image
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with a null default, so a new control shows no image until a Uri is set.
        /// </summary>
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register(
            "Uri", typeof(Peru.Uri), typeof(UriIconControl),
            new PropertyMetadata(null, new PropertyChangedCallback(UriIconControl.OnUriPropertyChanged)));
        
        public Peru.Uri Uri
        {
            get { return (Peru.Uri)GetValue(UriProperty); }
            set
            {
                SetValue(UriProperty, value);
                this.UpdateIcon();
            }
        }
        
        public static void OnUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UriIconControl iconControl = (UriIconControl)d;
            
            // Binding and style changes don't pass the CLR setter, so the icon is updated here
            // too, without a local value that would replace the binding.
            iconControl.UpdateIcon();
        }
 
        /// <summary>
        /// Defaults to false, so only the bundled pictures are used unless a caller opts in.
        /// </summary>
        public static readonly DependencyProperty UsePeruFileSystemIconsProperty = DependencyProperty.Register(
            "UsePeruFileSystemIcons", typeof(bool), typeof(UriIconControl),
            new PropertyMetadata(false, new PropertyChangedCallback(UriIconControl.OnUsePeruFileSystemIconsPropertyChanged)));
        
        public bool UsePeruFileSystemIcons
        {
            get { return (bool)GetValue(UsePeruFileSystemIconsProperty); }
            set
            {
                SetValue(UsePeruFileSystemIconsProperty, value);
                this.UpdateIcon();
            }
        }
        
        public static void OnUsePeruFileSystemIconsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UriIconControl iconControl = (UriIconControl)d;
            
            iconControl.UpdateIcon();
        }     

        #endregion
        
        #region Constructors
        
        public UriIconControl()
        {
            this.VerticalAlignment = VerticalAlignment.Center;
            // The fixed 16 by 16 size matches the bundled 16x16 pictures.
            this.Width = 16;
            this.Height = 16;
            
            // In the designer no Uri is bound, so a placeholder folder picture is shown instead.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                this.Source = UriIconControl.GetImageSourceForFileName("folder_16x16.png");
            }
        }
        
        #endregion
        
        #region Private methods
        
        private void UpdateIcon()
        {
            Peru.Uri uri = this.Uri;
            if (uri == null)
            {
                this.Source = null;
                return;
            }
            
            BitmapSource bmpSource;
            
            // The design-mode check keeps file-system and AppHelper calls out of the designer even
            // when the flag is set.
            if (this.UsePeruFileSystemIcons && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // The existence test follows the Uri's kind: a folder Uri is checked with
                // FolderExists and a file Uri with FileExists. A missing item goes straight to the
                // bundled picture.
                if ((uri.IsFolder && FileSystemManager.FolderExists(uri)) || (!uri.IsFolder && FileSystemManager.FileExists(uri)))
                {
                    // Any exception from loading the icon is swallowed, so the control shows the
                    // bundled picture instead of failing.
                    try
                    {
                        bmpSource = MediaSync.Shared.AppHelper.LoadPeruIconForFileOrFolder(uri, false, true);
                        if (bmpSource != null)
                        {
                            this.Source = bmpSource;
                            return;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            
            string imageFileName = "folder_16x16.png";
            
            // Only the "file" and "shellid" schemes keep the folder picture; any other scheme gets
            // device_16x16.png.
            if (uri != null && uri.Scheme != "file" && uri.Scheme != "shellid")
            {
                imageFileName = "device_16x16.png";
            }
            
            this.Source = UriIconControl.GetImageSourceForFileName(imageFileName);
        }
        
        /// <summary>
        /// Returns a frozen image for a file name under the Resources folder. It returns null for a
        /// null or empty name, or when loading throws.
        /// </summary>
        private static ImageSource GetImageSourceForFileName(string sIconName)
        {
            if (sIconName == null || sIconName.Length < 1)
            {
                return null;
            }
            
            try
            {
                System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                // The application pack URI resolves the name against resources built into the
                // application, so "folder_16x16.png" is looked up as Resources/folder_16x16.png.
                image.UriSource = new System.Uri(@"pack://application:,,,/Resources/" + sIconName);
                image.EndInit();
                // Freezing makes the bitmap read-only, so it can be shared and used from other
                // threads.
                image.Freeze();
                
                return image;
            }
            catch (System.Exception)
            {
            }
            
            return null;
        }
        
        #endregion
    }
}

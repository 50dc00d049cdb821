/*
 * Shows the Extensions text as one FileExtensionButton per entry plus a trailing "+" button, and
 * rebuilds all children whenever the dependency property changes. Edits never change the children
 * directly. They write a new comma list to Extensions, whose change callback rebuilds the panel,
 * and the two-way default binding passes the list back to the source. Edit normalises the input,
 * ignores empty, unchanged or duplicate entries, and asks the CanAddNewExtension handlers before
 * it replaces or appends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorbeLix.Interop;
using MediaSync.Dialogs;

namespace MediaSync.Controls
{
    /// <summary>
    /// Edits a comma list of file extensions: a FileExtensionButton per extension (edit, delete)
    /// and a button to add one; a new extension must pass CanAddNewExtension.
    /// </summary>
    public class FileExtensionEditControl : WrapPanel
    {
        public class CanAddNewExtensionEventArgs : EventArgs
        {
            public CanAddNewExtensionEventArgs(string sNewExtension)
            {
                NewExtension = sNewExtension;
            }

            public string NewExtension { get; private set; }
        }

        /// <summary>Answers false to refuse the extension.</summary>
        public delegate bool CanAddNewExtensionEventHandler(object sender, CanAddNewExtensionEventArgs e);

        public event CanAddNewExtensionEventHandler CanAddNewExtension;

        public static readonly DependencyProperty ExtensionsProperty = DependencyProperty.Register("Extensions", typeof(string), typeof(FileExtensionEditControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((FileExtensionEditControl)d).Rebuild()));

        /// <summary>
        /// A single static style gives every delete button the content "x".
        /// </summary>
        private static readonly Style DeleteButtonStyle = new Style(typeof(Button)) { Setters = { new Setter(ContentControl.ContentProperty, "x") } };

        public FileExtensionEditControl()
        {
            // Needed because WPF does not call the change callback for the default value, so
            // without it the "+" button would be missing at first.
            Rebuild();
        }

        /// <summary>The extensions, comma-separated, without dots.</summary>
        public string Extensions
        {
            get { return (string)GetValue(ExtensionsProperty); }
            set { SetValue(ExtensionsProperty, value); }
        }

        private List<string> ExtensionList
        {
            // Trims each entry and drops empty ones, so " jpg, ,png,," gives ["jpg", "png"] and a
            // null value gives an empty list.
            get { return (Extensions ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList(); }
        }

        private void Rebuild()
        {
            Children.Clear();
            foreach (string sExtension in ExtensionList)
            {
                FileExtensionButton button = new FileExtensionButton(sExtension) { ExtensionDeleteButtonStyle = DeleteButtonStyle };
                button.OnEdit += (s, e) => Edit(sExtension);
                // Removes every entry equal to this one and writes the list back, which triggers
                // Rebuild.
                button.OnDelete += (s, e) => Extensions = string.Join(",", ExtensionList.Where(x => x != sExtension));
                Children.Add(button);
            }
            Button add = new Button { Content = "+" };
            add.Click += (s, e) => Edit(null);
            Children.Add(add);
        }

        /// <summary>Asks for an extension in place of sOldExtension (null: a new one).</summary>
        private void Edit(string sOldExtension)
        {
            InputBox input = new InputBox { Title = ProductInfo.ApplicationName, HeadlineText = Lang._("MediaSync.Controls.FileExtensionEditControl.Input", "File extension:"), Text = sOldExtension ?? "" };
            // Any answer other than true, such as Cancel, leaves the list unchanged.
            if (input.ShowModal(Window.GetWindow(this)) != true)
                return;
            // Normalises the input, so ".JPG " becomes "jpg".
            string sNewExtension = input.Text.Trim().TrimStart('.').ToLower();
            List<string> extensions = ExtensionList;
            if (sNewExtension.Length == 0 || sNewExtension == sOldExtension || extensions.Contains(sNewExtension))
                return;
            // With several handlers attached, only the return value of the last handler counts, as
            // with any multicast delegate.
            if (CanAddNewExtension != null && !CanAddNewExtension(this, new CanAddNewExtensionEventArgs(sNewExtension)))
            {
                MessageBox.Show(Lang._("MediaSync.Controls.FileExtensionEditControl.ExtensionInUse", "This file extension already belongs to another chosen file type."), ProductInfo.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // IndexOf(null) is -1 for a new extension, so it is appended. An edited extension
            // keeps its position.
            int nIndex = extensions.IndexOf(sOldExtension);
            if (nIndex >= 0)
                extensions[nIndex] = sNewExtension;
            else
                extensions.Add(sNewExtension);
            Extensions = string.Join(",", extensions);
        }
    }
}

using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using MediaSync.Shared;

namespace MediaSync.Controls
{
    /// <summary>
    /// A text box for a folder: Uri shows as its path; a typed path that a folder name can hold
    /// becomes the new Uri and raises UriChanged.
    /// </summary>
    public class UriEditControl : TextBox
    {
        public class UriChangedEventArgs : EventArgs
        {
            public UriChangedEventArgs(Peru.Uri newUri)
            {
                NewUri = newUri;
            }

            public Peru.Uri NewUri { get; private set; }
        }

        public event EventHandler<UriChangedEventArgs> UriChanged;

        private Peru.Uri m_uri;

        public Peru.Uri Uri
        {
            get { return m_uri; }
            set
            {
                m_uri = value;
                Text = AppHelper.uriToPath(value, false, true);
            }
        }

        /// <summary>True when the path holds one of : * ? " &lt; &gt; | after its scheme or drive.</summary>
        public bool EnteredPathHasError { get; private set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            string sPath = Regex.Replace(Text.Trim(), @"^([a-z][a-z0-9+\-\.]+:/+|[a-z]:)", "", RegexOptions.IgnoreCase);
            EnteredPathHasError = sPath.IndexOfAny(":*?\"<>|".ToCharArray()) >= 0;
            if (EnteredPathHasError)
                return;
            m_uri = AppHelper.pathToUri(Text.Trim());
            if (UriChanged != null)
                UriChanged(this, new UriChangedEventArgs(m_uri));
        }
    }
}

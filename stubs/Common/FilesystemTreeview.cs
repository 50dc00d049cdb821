// Stand-in for the file-system tree of the maker's shared WPF library Common, which can't be had:
// the members MediaSync's folder dialog calls, written from that caller, in plain working form (a
// TreeView over the folders of the file system, filled as they are expanded).
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Common.FilesystemTreeview
{
    public interface ITreeviewEventListener
    {
        void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
        void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
    }

    public interface IFolderTreeControl
    {
        /// <summary>Expands the tree down to the folder and selects it.</summary>
        void SelectFolder(Peru.Uri uri);
    }

    public class FilesystemTreeview : TreeView
    {
    }

    /// <summary>A folder of the tree: its native path (ending in a separator) and its URI.</summary>
    public class TreeViewItemEx : TreeViewItem
    {
        public readonly string path;
        public readonly Peru.Uri uri;

        public TreeViewItemEx(string sPath, string sName)
        {
            path = sPath;
            uri = Peru.Pathes.NativePathToUri(sPath);
            Header = sName;
            Items.Add(null);   // placeholder until the folder is expanded
            Expanded += (s, e) => Fill();
        }

        internal void Fill()
        {
            if (Items.Count != 1 || Items[0] != null)
                return;
            Items.Clear();
            try
            {
                foreach (string sFolder in Directory.GetDirectories(path).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    Items.Add(new TreeViewItemEx(sFolder + Path.DirectorySeparatorChar, Path.GetFileName(sFolder)));
            }
            catch (Exception)
            {
                // a folder that can't be read shows no sub-folders
            }
        }
    }

    /// <summary>Fills the tree with the drives and tells the listener of every selection.</summary>
    public class FolderTreeControl : IFolderTreeControl
    {
        private readonly FilesystemTreeview m_tree;

        public FolderTreeControl(FilesystemTreeview tree, ITreeviewEventListener listener)
        {
            m_tree = tree;
            foreach (string sDrive in Directory.GetLogicalDrives())
                tree.Items.Add(new TreeViewItemEx(sDrive, sDrive));
            tree.SelectedItemChanged += (s, e) =>
            {
                TreeViewItemEx item = e.NewValue as TreeViewItemEx;
                if (item == null)
                    return;
                listener.onTreeViewItemSelected(item);
                listener.onTreeViewItemClicked(item);
            };
        }

        public void SelectFolder(Peru.Uri uri)
        {
            string sPath = Peru.Pathes.UriToNativePath(uri);
            if (sPath == null)
                return;
            sPath = Path.GetFullPath(sPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            ItemsControl parent = m_tree;
            TreeViewItemEx found = null;
            while (parent != null)
            {
                TreeViewItemEx next = parent.Items.OfType<TreeViewItemEx>().FirstOrDefault(i => sPath.StartsWith(i.path, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                    break;
                found = next;
                next.Fill();
                next.IsExpanded = true;
                parent = next.path.Length < sPath.Length ? next : null;
            }
            if (found != null)
            {
                found.IsSelected = true;
                found.BringIntoView();
            }
        }
    }
}

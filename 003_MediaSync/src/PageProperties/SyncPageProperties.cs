/*
 * Holds the bindable state of a sync progress page: the source and destination URIs, the current
 * file action, an overall progress counter and a list-entry counter with their maxima, and the
 * indeterminate and details-visible flags. Setters store a value and raise change notifications
 * through NotifyChange, including notifications for derived text properties. ActionAsText,
 * ListProgressString and ToggleDetailsText hold no state of their own and are rebuilt from the
 * fields through localized Lang._ lookups on every read. Because the progress setters clamp
 * against the current maxima, a maximum should be set before its matching current value. The
 * overall totals and the warning list are plain auto-properties that raise no notification.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Windows;

using DorbeLix.Interop;

using MediaSync.Classes;
using MediaSync.Interop.Classes;
using MediaSync.Interop.Interfaces;

using Peru;

using Uri = Peru.Uri;
#endregion

namespace MediaSync.PageProperties
{
	/// <summary>
	/// Properties of the sync page
	/// </summary>
	public class SyncPageProperties : PropertyChangedNotifier
	{
		/// <summary>
		/// Backing fields for the bindable properties below; only the setters and init write them.
		/// </summary>
		private Uri m_sourceUri = null;
		private Uri m_destinationUri = null;
		private IMediaSyncerProgressListener.Actions m_nAction;
		private long m_nCurrentProgress;
		private long m_nMaxProgress;
		private long m_nListEntry;
		private long m_nMaxListEntries;
		private bool m_bIsIndeterminatedProgress;
		private bool m_bDetailsVisible;
		
		/// <summary>
		/// Default construtor
		/// </summary>		
		public SyncPageProperties()
		{
			// Defaults mean no action, progress 0 of 1, list entry 0 of 1 and an indeterminate
			// bar, so ListProgressString starts empty.
			init(null,
			     null,
			     IMediaSyncerProgressListener.Actions.None,
			     0,
			     1,
			     0,
			     1,
			     true);
		}
		
		public SyncPageProperties(Uri sourceUri,
		                          Uri destinationUri,
		                          IMediaSyncerProgressListener.Actions nAction,
		                          long nCurrentProgress,
		                          long nMaxProgress,
		                          long nListEntry,
		                          long nMaxListEntries,
		                          bool isIndeterminatedProgress)
		{
			init(sourceUri,
			     destinationUri,
			     nAction,
			     nCurrentProgress,
			     nMaxProgress,
			     nListEntry,
			     nMaxListEntries,
			     isIndeterminatedProgress);
		}
		
		/// <summary>
		/// Called innitially from constructors to start class properties
		/// </summary>
		private void init(Uri sourceUri,
		                  Uri destinationUri,
		                  IMediaSyncerProgressListener.Actions nAction,
		                  long nCurrentProgress,
		                  long nMaxProgress,
		                  long nListEntry,
		                  long nMaxListEntries,
		                  bool isIndeterminatedProgress)
		{
			m_sourceUri = sourceUri;
			m_destinationUri = destinationUri;
			m_nAction = nAction;
			m_nCurrentProgress = nCurrentProgress;
			m_nMaxProgress = nMaxProgress;
			m_nListEntry = nListEntry;
			m_nMaxListEntries = nMaxListEntries;
			m_bIsIndeterminatedProgress = isIndeterminatedProgress;
			// Details always start visible whatever the constructor gets, so ToggleDetailsText
			// first reads "Hide Details".
			m_bDetailsVisible = true;
			
			// Each instance gets its own empty warning list; OverallCreatedFolders is not assigned
			// and keeps its default of 0.
			OverallCopiedFiles = 0;
			OverallCopiedBytes = 0;
			OverallSyncWarnings = new List<SyncError>();
		}
			
		public string PageTitle {
			get {				
				// The title is looked up again on every read, and the empty setter discards any
				// assigned value.
				return Lang._("MediaSync.SyncPage.Title",
				              "Sync In Progress...");
			}
			set {
				
			}
		}
		
		/// <summary>
		/// The folder in the source sync device.
		/// </summary>		
		public Uri Source {
			get {
				return m_sourceUri;
			}
			set {
				m_sourceUri = value;
				
				NotifyChange("Source");
			}
		}
		
		/// <summary>
		/// The destination of the currently choosen pair to sync.
		/// </summary>
		public Uri Destination {
			get {
				return m_destinationUri;
			}
			set {
				m_destinationUri = value;
				
				NotifyChange("Destination");				
			}
		}
		
		/// <summary>
		/// The current file action while syncing.
		/// </summary>		
		public IMediaSyncerProgressListener.Actions Action {
			get {
				return m_nAction;
			}
			set {
				// Only a change into or out of None or FolderScan switches which branch
				// ListProgressString takes, e.g. FolderScan to CopyFile turns "Scanning folders
				// for changes" into "Action X of Y"; CopyFile to DeleteFile keeps the same text,
				// so no refresh is raised for it.
				bool doEntryUpdate = false;
				
				// if its a new sync, the listentry string has to be updated as well
				if(m_nAction == IMediaSyncerProgressListener.Actions.None ||
				   value == IMediaSyncerProgressListener.Actions.None ||
				   m_nAction == IMediaSyncerProgressListener.Actions.FolderScan ||
				   value == IMediaSyncerProgressListener.Actions.FolderScan)
				{
					doEntryUpdate = true;
				}
				
				// No equality check here, so assigning the same action still raises both
				// notifications.
				m_nAction = value;
				
				NotifyChange("Action");
				NotifyChange("ActionAsText");
				
				// if its a new sync, the listentry string has to be updated as well
				if(doEntryUpdate)
				{					
					NotifyChange("ListProgressString");
				}
			}
		}
		
		/// <summary>
		/// Action as string
		/// </summary>
		public string ActionAsText {
			get {
				string action = "";
				
				// None and any value without a case leave the empty string.
				switch(m_nAction)
				{
					case IMediaSyncerProgressListener.Actions.CreateFolder:
						action = Lang._("MediaSync.Action.CreateFolder", "Create folder");
						break;
						
					case IMediaSyncerProgressListener.Actions.DeleteFolder:
						action = Lang._("MediaSync.Action.DeleteFolder", "Delete folder");
						break;
						
					case IMediaSyncerProgressListener.Actions.CopyFile:
						action = Lang._("MediaSync.Action.CopyFile", "Copy file");
						break;
						
					case IMediaSyncerProgressListener.Actions.DeleteFile:
						action = Lang._("MediaSync.Action.DeleteFile", "Delete file");
						break;
						
					case IMediaSyncerProgressListener.Actions.FolderScan:
						action = Lang._("MediaSync.Action.ScanningFolder", "Scanning folder");
						break;
						
					case IMediaSyncerProgressListener.Actions.None:
						break;
				}
				
				return action;
			}
		}
		
		/// <summary>
		/// The value of the overall progress
		/// </summary>
		public long CurrentProgress {
			get {
				return m_nCurrentProgress;
			}
			set {
				// ignore invalid states
				if(value == m_nCurrentProgress)
				{
					return;
				}
				
				if(value > m_nMaxProgress)
				{
					m_nCurrentProgress = m_nMaxProgress;
				}
				else
				{				
					m_nCurrentProgress = value;
				}
				
				NotifyChange("CurrentProgress");
			}
		}
		
		/// <summary>
		/// The max value of the overall progress
		/// </summary>
		public long MaxProgress {
			get {
				return m_nMaxProgress;
			}
			set {
				// ignore invalid states
				if(value == m_nMaxProgress)
				{
					return;
				}
				
				// Lowering the maximum does not re-clamp CurrentProgress, which can then sit above
				// it.
				m_nMaxProgress = value;
				
				NotifyChange("MaxProgress");
			}
		}
		
		/// <summary>
		/// The current entry of the progress bar
		/// </summary>
		public long ListEntry {
			get {
				return m_nListEntry;
			}
			set {
				// ignore invalid states
				if(value == m_nListEntry)
				{
					return;
				}
				
				// Clamped like CurrentProgress, against MaxListEntries; ListProgressString is also
				// notified because it shows this number.
				if(value > m_nMaxListEntries)
				{
					m_nListEntry = m_nMaxListEntries;
				}
				else
				{				
					m_nListEntry = value;
				}
				
				NotifyChange("ListEntry");
				NotifyChange("ListProgressString");
			}
		}
		
		/// <summary>
		/// Sets the max list entries
		/// </summary>
		public long MaxListEntries {
			get {
				return m_nMaxListEntries;
			}
			set {
				// ignore invalid states
				if(value == m_nMaxListEntries)
				{
					return;
				}
				
				// ListProgressString is notified too because it embeds this maximum as %MAX%.
				m_nMaxListEntries = value;
				
				NotifyChange("MaxListEntries");
				NotifyChange("ListProgressString");
			}
		}
		
		/// <summary>
		/// returns a string depending on the current action
		/// </summary>
		public string ListProgressString {
			get {
				string action = "";
				
				// FolderScan gives a fixed text, None gives an empty string, and every other
				// action fills the template, e.g. entry 3 of 10 gives "Action 3 of 10" with the
				// default text.
				if(m_nAction == IMediaSyncerProgressListener.Actions.FolderScan)
				{
					// Scanning Page
					action = Lang._("MediaSync.SyncPage.ScanningFoldersForChanges", "Scanning folders for changes");
				}
				else if (m_nAction != IMediaSyncerProgressListener.Actions.None)
				{
					// Progress Page
					action = Lang._("MediaSync.SyncPage.ActionXofY", "Action %CURRENT% of %MAX%");
					action = action.Replace("%CURRENT%", m_nListEntry.ToString());
					action = action.Replace("%MAX%", m_nMaxListEntries.ToString());
				}				
				
				return action;
			}
		}
		
		/// <summary>
		/// Called from interfaces, to update the binding
		/// </summary>
		public void updateListProgressString()
		{
			// Raises the notification without changing any field.
			NotifyChange("ListProgressString");
		}
		
		/// <summary>
		/// Whether the progress is indeterminate
		/// </summary>
		public bool IsIndeterminatedProgress {
			get {
				return m_bIsIndeterminatedProgress;
			}
			set {
				// Always notifies, even when the value is unchanged.
				m_bIsIndeterminatedProgress = value;
				
				NotifyChange("IsIndeterminatedProgress");
			}
		}
		
		/// <summary>
		/// Only stores the flag and refreshes the button text; it does not show or hide anything
		/// itself.
		/// </summary>
		public void setToggleDetailsText(bool detailsVisible)
		{
			m_bDetailsVisible = detailsVisible;
			
			NotifyChange("ToggleDetailsText");
		}
		
		public string ToggleDetailsText {
			get {
				string text = "";
				
				// In design time the text is always "Hide Details", regardless of the flag.
				if(m_bDetailsVisible || IsDesignTime)
				{
					text = Lang._("MediaSync.SyncPage.HideDetails", "Hide Details");
				}
				else
				{
					text = Lang._("MediaSync.SyncPage.ShowDetails", "Show Details");
				}
				
				return text;
			}			
		}
		
		/// <summary>
		/// These totals raise no change notification when assigned.
		/// </summary>
		public long OverallCopiedFiles {
			get;
			set;
		}
		
		public long OverallCopiedBytes {
			get;
			set;
		}
		
		public long OverallCreatedFolders {
			get;
			set;
		}
	
		public List<SyncError> OverallSyncWarnings {
			get;
			set;
		}
		
		/// <summary>
		/// Re-raises notifications for every localized string property so that bound text switches
		/// language; the numeric and URI properties do not depend on language.
		/// </summary>
		protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
		{
			NotifyChange("PageTitle");	
			NotifyChange("ActionAsText");
			NotifyChange("ListProgressString");
			NotifyChange("ToggleDetailsText");
		}
	}
}

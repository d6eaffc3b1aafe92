/*
 * Folder tree control, its per-folder view model, and a folder dialog built on it. FolderBrowser
 * fills its TreeView with one DirectoryData per drive. Each node lists its child folders when the
 * tree reads SubItems, and it marks itself expanded or selected according to the SelectedPath
 * handed down when it was built. Choosing a tree item sets SelectedPath, which raises
 * SelectedPathChanged. FolderDialog shows that path in its text box, and its buttons accept the
 * path, create the typed folder or delete an empty one, rebuilding the tree afterwards.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ZalleRix
{
	/// <summary>
	/// FolderBrowser.xaml の相互作用ロジック
	/// </summary>
	public partial class FolderBrowser : UserControl
	{
		List<DirectoryData> FItemList;

		public static readonly DependencyProperty SelectedPathProperty =
		DependencyProperty.Register("SelectedPath", typeof(string), typeof(FolderBrowser), new FrameworkPropertyMetadata(string.Empty));

		public string SelectedPath
		{
			get
			{
				return (string)GetValue(SelectedPathProperty);
			}
			set
			{
				// The event is raised before the value is stored, so handlers read the old path
				// from SelectedPath and the new one from e.NewValue. A binding or a direct
				// SetValue skips this setter and raises nothing.
				OnSelectedPathChanged(new RoutedPropertyChangedEventArgs<string>(SelectedPath, value, FolderBrowser.SelectedPathChangedEvent));
				SetValue(SelectedPathProperty, value);
			}
		}

		public static readonly RoutedEvent SelectedPathChangedEvent = EventManager.RegisterRoutedEvent("SelectedPathChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(FolderBrowser));

		public event RoutedPropertyChangedEventHandler<string> SelectedPathChanged
		{
			add { AddHandler(SelectedPathChangedEvent, value); }
			remove { RemoveHandler(SelectedPathChangedEvent, value); }
		}

		public FolderBrowser()
		{
			InitializeComponent();
		}

		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateList();
		}

		/// <summary>
		/// Rebuilds the whole tree from the drives. The current SelectedPath decides which nodes
		/// start expanded and which one is selected, so set it before calling this.
		/// </summary>
		public void UpdateList()
		{
			FItemList = new List<DirectoryData>();

			foreach (DriveInfo info in DriveInfo.GetDrives())
			{
				var item = new DirectoryData(null, info.Name, SelectedPath);
				FItemList.Add(item);
			}

			treeView.ItemsSource = FItemList;

			System.Windows.Input.Keyboard.Focus(treeView);
		}

		protected virtual void OnSelectedPathChanged(RoutedPropertyChangedEventArgs<string> args)
		{
			this.RaiseEvent(args);
		}

		private void treeViewItem_Expanded(object sender, RoutedEventArgs e)
		{
			var item = e.Source as System.Windows.Controls.TreeViewItem;

			if (item != null)
			{
				item.BringIntoView();
				// Marked handled so the bubbling event does not reach handlers on the enclosing
				// items.
				e.Handled = true;
			}
		}

		private void treeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			var item = e.Source as System.Windows.Controls.TreeViewItem;

			if (item != null)
			{
				var info = item.Header as DirectoryData;
				if (info != null )
				{
					// Goes through the setter, so SelectedPathChanged is raised.
					SelectedPath = info.FullName;
				}
				e.Handled = true;
			}
		}
	}

	public class DirectoryData : INotifyPropertyChanged
	{
		DirectoryInfo FDirectoryInfo;
		string FDirectoryName;
		string FFullName;
		BitmapSource FDirectoryIcon;
		/// <summary>
		/// Holds one placeholder until SubItems is first read, so the tree shows an expander before
		/// any child folder is listed.
		/// </summary>
		List<DirectoryData> FSubItems;
		/// <summary>
		/// Set only when a directory listing found at least one subfolder. Without it, SubItems
		/// returns the empty list unchanged.
		/// </summary>
		bool FHasSubItems;
		static BitmapSource FDefaultIcon;
		bool FIsExpanded;
		bool FIsSelected;
		string FSelectedPath;

		public string DirectoryName
		{
			get { return FDirectoryName; }
			set { FDirectoryName = value; }
		}

		public string FullName
		{
			get { return FFullName; }
			set { FFullName = value; }
		}

		public BitmapSource DirectoryIcon
		{
			get { return FDirectoryIcon; }
			set { FDirectoryIcon = value; }
		}

		public bool IsExpanded
		{
			get { return FIsExpanded; }
			set
			{
				FIsExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		public bool IsSelected
		{
			get { return FIsSelected; }
			set
			{
				FIsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public List<DirectoryData> SubItems
		{
			get
			{
				// The folder is listed again on every read, so the children reflect the disk at
				// that moment. Hidden folders are skipped, and a child whose constructor throws,
				// such as one whose own listing is refused, is left out silently.
				if (FHasSubItems)
				{
					var tmpList = new List<DirectoryData>();
					foreach (DirectoryInfo info in FDirectoryInfo.GetDirectories())
					{
						if ((info.Attributes & System.IO.FileAttributes.Hidden) != System.IO.FileAttributes.Hidden)
						{
							try
							{
								tmpList.Add(new DirectoryData(this, info.FullName, FSelectedPath));
							}
							catch
							{
							}
						}
					}
					// Sorted by name so the order does not depend on what GetDirectories returns.
					tmpList.Sort(SortComparison);
					FSubItems = new List<DirectoryData>(tmpList);
				}
				return FSubItems;
			}
		}

		#region プロパティ変更通知イベントの実装
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;

			if (handler != null)
			{
				var ev = new PropertyChangedEventArgs(propertyName);
				handler(this, ev);
			}
		}
		#endregion

		struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll")]
		static extern int SHGetFileInfo(
			  string pszPath,
			  uint dwFileAttributes,
			  ref SHFILEINFO psfi,
			  int cbSizeFileInfo,
			  uint uFlags);

		[DllImport("user32.dll")]
		static extern bool DestroyIcon(IntPtr hIcon);

		// SHGetFileInfo 定数
		const uint SHGFI_ICON = 0x000000100;     // get icon
		const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
		const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

		/// <summary>
		/// A null parent marks a drive root. Only roots get their own shell icon and a readiness
		/// check, and a root whose drive is not ready gets no placeholder and so no expander. Other
		/// nodes share the icon taken from the system folder. A listing refused by the file system
		/// throws out of this constructor.
		/// </summary>
		public DirectoryData(DirectoryData parentData, string dirName, string selectedPath)
		{
			DriveInfo driveInfo = null;
			if (parentData == null)
			{
				driveInfo = new DriveInfo(dirName);
			}

			FSelectedPath = selectedPath;

			FDirectoryInfo = new DirectoryInfo(dirName);

			if (parentData == null)
			{
				FDirectoryIcon = GetFolderIcon(FDirectoryInfo.FullName);
			}
			else
			{
				FDirectoryIcon = FDefaultIcon;
			}

			FFullName = FDirectoryInfo.FullName;
			FDirectoryName = FDirectoryInfo.Name;

			FSubItems = new List<DirectoryData>();

			// ファイルシステム (ハードディスク、ネットワーク) であれば
			if (driveInfo != null)
			{
				if (driveInfo.IsReady)
				{
					var info = new System.IO.DirectoryInfo(driveInfo.Name);
					AddDummyData(info);
				}
			}
			else
			{
				AddDummyData(FDirectoryInfo);
			}
			// Sets the backing fields directly, so no PropertyChanged is raised; nothing can be
			// listening to a node that is still under construction.
			SetExpandedAndSelectedProperty(dirName);
		}

		static DirectoryData()
		{
			FDefaultIcon = GetFolderIcon(Environment.GetFolderPath(Environment.SpecialFolder.System));
		}

		DirectoryData()
		{
		}

		/// <summary>
		/// Null items sort first. Names are compared with the current culture's rules.
		/// </summary>
		int SortComparison(DirectoryData x, DirectoryData y)
		{
			if (x == null)
			{
				if (y == null) return 0;
				return -1;
			}

			if (y == null) return 1;

			return x.DirectoryName.CompareTo(y.DirectoryName);
		}

		void SetExpandedAndSelectedProperty(string dirName)
		{
			// Nothing is expanded or selected when the path is null, empty, or no longer exists.
			if (FSelectedPath == string.Empty || FSelectedPath == null) return;

			if (!System.IO.Directory.Exists(FSelectedPath)) return;

			// The match ignores case, so "c:\data" selects the node "C:\Data".
			if (String.Compare(FSelectedPath, dirName, true) == 0)
			{
				FIsSelected = true;
				return;
			}

			// For example, with "C:\Users\x" selected, the nodes "C:\" and "C:\Users" expand, but
			// not "C:\User". The prefix ends with a separator, as drive roots already do.
			if (FSelectedPath.StartsWith(dirName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
			{
				FIsExpanded = true;
			}
		}

		void AddDummyData(DirectoryInfo info)
		{
			// Only counts subfolders to decide whether the node can expand. The real children are
			// built later by SubItems.
			DirectoryInfo[] folders = info.GetDirectories();
			if (folders.Length > 0)
			{
				FHasSubItems =  true;
				var dummy = new DirectoryData();
				FSubItems.Add(dummy);
			}
		}

		static BitmapSource GetFolderIcon(string path)
		{
			BitmapSource iconSource = null;
			SHFILEINFO fileInfo = new SHFILEINFO();
			// The flags ask for the small icon. On failure, hIcon stays zero and null is returned.
			SHGetFileInfo(path, 0, ref fileInfo, Marshal.SizeOf(fileInfo), SHGFI_ICON | SHGFI_SMALLICON);
			if (fileInfo.hIcon != IntPtr.Zero)
			{
				iconSource = Imaging.CreateBitmapSourceFromHIcon(fileInfo.hIcon, System.Windows.Int32Rect.Empty, null);
				// The bitmap holds its own copy, so the shell's icon handle is released.
				DestroyIcon(fileInfo.hIcon);
			}
			return iconSource;
		}
	}

	/// <summary>
	/// ダイレクトフォルダブラウザーダイアログ
	/// </summary>
	public partial class FolderDialog : Window
	{
		/// <summary>
		/// Static, so one SetOwnerWindow call applies to every FolderDialog constructed afterwards.
		/// </summary>
		static Window m_ownerWindow;
		static Func<Window, Size> m_calculateWindowSize;

		public static void SetOwnerWindow(Window owner, Func<Window, Size> calculateWindowSize)
		{
			m_ownerWindow = owner;
			m_calculateWindowSize = calculateWindowSize;
		}

		/// <summary>
		/// メッセージ
		/// </summary>
		public string Message
		{
			get
			{
				return lblMessage.Content.ToString();
			}
			set
			{
				lblMessage.Content = value;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FolderDialog()
		{
			InitializeComponent();

			if (m_calculateWindowSize != null)
			{
				// The callback receives the new dialog, and its result replaces the dialog's width
				// and height.
				Size size = m_calculateWindowSize(this);
				Width = size.Width;
				Height = size.Height;
			}

			Owner = m_ownerWindow;
			if (Owner == null)
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			string dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			// The desktop folder is the starting selection. This runs before the browser loads, so
			// its first tree opens toward that folder.
			folderBrowser.SelectedPath = dir;
		}

		public string SelectedPath
		{
			// Reads the text box, which may hold an edited path that matches no tree node. The
			// setter goes to the browser, whose change event then updates the text box.
			get { return txtSelectedFolder.Text; }
			set
			{
				folderBrowser.SelectedPath = value;
			}
		}

		private void folderBrowser_SelectedPathChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
		{
			txtSelectedFolder.Text = e.NewValue;
		}

		private void GridButton_Click(object sender, RoutedEventArgs e)
		{
			// OK ボタン
			if (btnOk.Equals(e.Source))
			{
				DialogResult = true;
				this.Close();
			}
			// 新規ボタン
			else if (btnNew.Equals(e.Source))
			{
				// The typed path is created together with any missing parent folders. It is then
				// selected, and the tree is rebuilt so that it opens to the new folder.
				if (!System.IO.Directory.Exists(txtSelectedFolder.Text))
				{
					try
					{
						System.IO.Directory.CreateDirectory(txtSelectedFolder.Text);
					}
					catch (Exception ex)
					{
						// An empty or invalid path, or one without the right to write there.
						new MessageBoxWindow("閉じる") {
							Message =
							string.Format("フォルダ \"{0}\" は作成できません。\r\n\r\n", txtSelectedFolder.Text) +
							ex.Message,
							Title = "フォルダ作成エラー",
							IconImage = MessageBoxWindow.MessageBoxIcon.Warning
						}.ShowDialog();
						return;
					}

					SelectedPath = txtSelectedFolder.Text;
					folderBrowser.UpdateList();
				}
				else
				{
					new MessageBoxWindow("閉じる") {
						Message =
						string.Format("フォルダ \"{0}\" は作成できません。\r\n\r\n", txtSelectedFolder.Text) +
						"同じ名前のフォルダがあります。",
						Title = "フォルダ作成エラー",
						IconImage = MessageBoxWindow.MessageBoxIcon.Warning
					}.ShowDialog();
				}
			}
			else if (btnDelete.Equals(e.Source))
			{
				string path = txtSelectedFolder.Text;

				// A path that does not exist does nothing.
				if (System.IO.Directory.Exists(path))
				{
					// ディレクトリを削除する: only an empty one, so subfolders count as content too
					if (System.IO.Directory.GetFileSystemEntries(path).Length == 0)
					{
						var result = new MessageBoxWindow(
							"はい",
							"いいえ") {
							Message =
							string.Format("フォルダ \"{0}\" を削除します。\r\n\r\n", path) +
							"・削除する場合は [はい] をクリックしてください。\r\n" +
							"・削除しない場合は [いいえ] をクリックしてください。",
							Title = "フォルダを削除しますか？",
							IconImage = MessageBoxWindow.MessageBoxIcon.Question
						}.ShowDialog();

						// Only a true dialog result deletes. Afterwards the parent folder is
						// selected and the tree is rebuilt, so the removed node disappears.
						if (result == true)
						{
							System.IO.Directory.Delete(path);

							SelectedPath = System.IO.Path.GetDirectoryName(path);
							folderBrowser.UpdateList();
						}
					}
					else
					{
						new MessageBoxWindow("閉じる") {
							Message =
							string.Format("フォルダ \"{0}\" は削除できません。\r\n\r\n", path) +
							"フォルダの中のファイルやフォルダを削除してから実行してください。",
							Title = "フォルダ削除エラー",
							IconImage = MessageBoxWindow.MessageBoxIcon.Warning
						}.ShowDialog();
					}
				}
			}
		}
	}
}

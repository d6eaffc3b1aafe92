/*
 * Shows a modal-style message window with an icon, message text and one or two buttons.
 * SetOwnerWindow stores an owner and a size callback in static fields, so they apply to every
 * window created afterwards. The button constructor attaches that owner, or centers on screen when
 * none is set. Clicking the first button sets DialogResult to true and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
namespace ZalleRix
{
	public partial class MessageBoxWindow : Window
	{
		private static Window m_ownerWindow;
		/// <summary>
		/// Called once per new instance with that instance; while null, the window keeps its XAML
		/// size.
		/// </summary>
		private static Func<Window,System.Windows.Size> m_calculateWindowSize;

		private MessageBoxIcon m_iconImage = MessageBoxIcon.Default;

		static MessageBoxWindow()
		{

		}

		public static void SetOwnerWindow(Window owner, Func<Window, System.Windows.Size> calculateWindowSize)
		{
			m_ownerWindow = owner;
			m_calculateWindowSize = calculateWindowSize;
		}

		public MessageBoxWindow()
		{
			InitializeComponent();
			if (MessageBoxWindow.m_calculateWindowSize != null)
			{
				var size = MessageBoxWindow.m_calculateWindowSize(this);
				this.Width = size.Width;
				this.Height = size.Height;
			}
		}

		public MessageBoxIcon IconImage
		{
			set 
			{
				m_iconImage = value;

				BitmapImage image = new BitmapImage();
				image.BeginInit();
				// The resource path comes from the enum name, e.g. Warning gives
				// /ZalleRix;component/Resources/Warning.ico.
				image.UriSource = new Uri(string.Format("/ZalleRix;component/Resources/{0}.ico", value.ToString()), UriKind.Relative);
				image.EndInit();
				this.imgIcon.Source = image;
				// Caps the shown size at 48 units, so a 256-wide icon displays 48 wide.
				imgIcon.Width = Math.Min(imgIcon.Source.Width, 48);
				imgIcon.Height = Math.Min(imgIcon.Source.Height, 48);
			}
			get { return m_iconImage; }
		}

		public string Message
		{
			set { this.tbMessage.Text = value; }
			get { return tbMessage.Text; }
		}


		public MessageBoxWindow(object objButton1, object objButton2 = null)
			: this()
		{
			this.Owner = m_ownerWindow;
			if (this.Owner == null)
			{
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			}
			this.btnOk.Content = objButton1;
			// With no second content, the cancel button is collapsed and only one button appears.
			if (objButton2 == null)
			{
				this.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				this.btnCancel.Content = objButton2;
			}

		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		public enum MessageBoxIcon
		{
			Cancel = 0,
			Default = 1,
			Error = 2,
			Info = 3,
			Ok = 4,
			Question = 5,
			Warning = 6,
		}
	}
}

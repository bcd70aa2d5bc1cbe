#region	using directives

using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace Go
{
	/// <summary>
	/// The start-up picture. Program.Main shows it without waiting (it stays up, non-modal, while
	/// the MainFrame is built and its message loop starts), and MainFrame's Load closes it.
	/// </summary>
	public class SplashScreen : System.Windows.Forms.Form
	{
		private static SplashScreen				ms_frmSplash = null;

		private System.Windows.Forms.PictureBox	m_pbImage;

		private SplashScreen( Image img )
		{
			InitializeComponent();
			m_pbImage.Image = img;
			ClientSize = img.Size;
		}

		#region Public methods
		/// <summary>
		/// Shows strImage centred on the screen and returns at once. astrArgs: start-up options
		/// for the splash screen; none are defined, Program passes an empty list.
		/// </summary>
		public static void ShowSplashScreen( string strImage, string[] astrArgs )
		{
			if( ms_frmSplash != null )
				return;
			ms_frmSplash = new SplashScreen( Image.FromFile( strImage ) );
			ms_frmSplash.Show();
			// paint it now: the message loop only starts when the MainFrame is built
			ms_frmSplash.Refresh();
			Application.DoEvents();
		}

		/// <summary>
		/// Closes the splash screen, if it is shown.
		/// </summary>
		public static void CloseForm()
		{
			if( ms_frmSplash == null )
				return;
			ms_frmSplash.Close();
			ms_frmSplash.Dispose();
			ms_frmSplash = null;
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing && m_pbImage.Image != null )
			{
				m_pbImage.Image.Dispose();
				m_pbImage.Image = null;
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_pbImage = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// m_pbImage
			// 
			this.m_pbImage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_pbImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// SplashScreen
			// 
			this.Controls.Add(this.m_pbImage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}

#region	using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
#endregion

namespace JalreNex
{
	public class RTLDialog : System.Windows.Forms.Form
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;


		//
		// The .NET framework does not provide RightToLeft support for everything, even though
		// the Windows OS does quite nicely indeed.  That means that we have to "do-it-ourselves"
		// sometimes.  These calls are part of that ability.  All we do is to read the orginal
		// good-point-with-which-to-anchor-controls and reverse it.
		public RTLDialog()
		{
			if (RTLHelp.RTL)
			{
				this.RightToLeft = RightToLeft.Yes;
				this.RightToLeftLayout = true;
			}
		}

		//
		// If the RTLDialog class is used, then call the RelativeControl RTL proc from here.
		// NOTE: If non standard RTL constructs are present, then this would not work. The
		// RTLDialog class will assist in adjusting, but additional work is required.
		protected override void OnLoad(EventArgs e)
		{
			if (RTLHelp.RTL)
			{
				// The form itself passes false: its own children are not moved here, since the
				// RightToLeftLayout set in the constructor mirrors them; only controls nested in
				// containers are swapped by hand.
				RTLSwapChildren(this, false);
			}

			// Called after mirroring so Load handlers see the final positions.
			base.OnLoad(e);
		}

		//
		// This is the "work-a-round" for Windows Forms specifics.  This proc could be
		// called directly to do its magic.  The "type" switch would need to be
		// made to handle other cases that may/potentially exist in dialogs. General
		// UserControls are not given consideration here to keep this proc short.  At
		// the same time, I know this is not the best way to check the types for switching.
		private void RTLSwapChildren(Control control, bool bSwap)
		{
			// swap positions of controls
			if (bSwap)
			{
				foreach (Control c in control.Controls)
				{
					// Mirror within the parent's width, e.g. width 300, child at Left 20 and width
					// 50 (Right 70) moves to Left 230.
					c.Left = control.Width - c.Right;
				}
			}

			foreach(Control c in control.Controls)
			{
				// Exact type checks, so derived types such as TabPage or FlowLayoutPanel do not
				// match here; tab pages are reached only through their TabControl.
				if (c.GetType() == typeof(Panel) || c.GetType() == typeof(GroupBox))
					RTLSwapChildren(c, true);

				// if a tab-control exists, change and recalc.
				if (c.GetType() == typeof(TabControl))
				{
					TabControl tc = (TabControl) c;
					tc.RightToLeft = RightToLeft.Yes;
					tc.RightToLeftLayout = true;

					foreach (Control cTab in c.Controls)
						RTLSwapChildren(cTab, true);
				}

				//
				// Listview controls are so odd!
				if (c.GetType() == typeof(ListView))
				{
					ListView lv = (ListView) c;
					lv.RightToLeft = RightToLeft.Yes;
					lv.RightToLeftLayout = true;
				}
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "RTLDialog";
		}
		#endregion
	}
}

/*
 * Tests Go's dialogs by setting options as MainFrame would, then showing the dialog modally and
 * clicking its controls from a Shown handler. Afterwards the test reads the results back. Controls
 * are found by their text through a recursive search of the control tree. This relies on the
 * strings the constructor loads, since the dialogs take their button texts from MT.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Go;
using JalreNex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The rules of Go's dialogs, used as MainFrame uses them: options set, the dialog shown and
	/// answered by a click, the options read back.
	/// </summary>
	public class DialogTests
	{
		public DialogTests()
		{
			// The dialogs read their button and option texts from these keys, and ShowAndClick
			// finds the controls by the same texts.
			MT.InitialiseMessageStringsFromProgram( new string[] {
				"DLGCONERR_RETRY", "Retry", "DLGCONERR_CHOOSEIF", "Choose interface",
				"DLGCONERR_QUIT", "Quit", "DLGCONERR_CANCEL", "Cancel",
				"DLGSTART_SELECTED", "Only ticked" } );
		}

		/// <summary>
		/// Depth first, in Controls order: returns the first match in the whole tree, or null if
		/// there is none.
		/// </summary>
		private static T Find<T>( Control parent, Func<T, bool> fnMatch ) where T : Control
		{
			foreach( Control c in parent.Controls )
			{
				T		t = c as T;
				if( t != null && fnMatch( t ) )
					return t;
				t = Find<T>( c, fnMatch );
				if( t != null )
					return t;
			}
			return null;
		}

		/// <summary>
		/// Shows the dialog and, once it is up, clicks the buttons (or radio buttons) named by astrClick in turn.
		/// </summary>
		private static DialogResult ShowAndClick( Form dlg, params string[] astrClick )
		{
			// ShowDialog blocks until the dialog closes, so the clicks run from Shown; a button
			// that sets a DialogResult ends the loop. A radio button with the text is preferred;
			// with neither, Find returns null and the click throws.
			dlg.Shown += delegate
			{
				foreach( string str in astrClick )
				{
					RadioButton		rb = Find<RadioButton>( dlg, r => r.Text == str );
					if( rb != null )
						rb.PerformClick();
					else
						Find<Button>( dlg, btn => btn.Text == str ).PerformClick();
				}
			};
			return dlg.ShowDialog();
		}

		[Fact]
		public void PrintOptions_RoundTripThroughOK()
		{
			DialogPrintOptions		dlg = new DialogPrintOptions( DialogPrintOptions.DialogueUse.FlowChart_Print );
			dlg.SetSelectionOption( new string[] { "main", "proc1", "proc2" }, new bool[] { false, true, true } );
			dlg.Print = DialogPrintOptions.PrintType.Selected;
			dlg.Page = DialogPrintOptions.PageType.SeperateOneToOne;

			Assert.Equal( DialogResult.OK, ShowAndClick( dlg, "OK" ) );
			bool[]		abStates;
			dlg.GetSelectionOptions( out abStates );
			Assert.Equal( new bool[] { false, true, true }, abStates );
			Assert.Equal( DialogPrintOptions.PrintType.Selected, dlg.Print );
			Assert.Equal( DialogPrintOptions.PageType.SeperateOneToOne, dlg.Page );
		}

		[Fact]
		public void PrintOptions_ListOnlyForSelected_PageOnlyForFlowCharts()
		{
			DialogPrintOptions		dlg = new DialogPrintOptions( DialogPrintOptions.DialogueUse.FlowChart_PrintPreview );
			// The first CheckedListBox found is taken, and the page group is the GroupBox that
			// does not hold that list.
			CheckedListBox			clb = Find<CheckedListBox>( dlg, c => true );
			GroupBox				gbPage = Find<GroupBox>( dlg, g => ! g.Contains( clb ) );
			Assert.False( clb.Enabled );
			Assert.True( gbPage.Enabled );
			// Changing Print switches the list on for Selected and off for All at once, without
			// the dialog being shown.
			dlg.Print = DialogPrintOptions.PrintType.Selected;
			Assert.True( clb.Enabled );
			dlg.Print = DialogPrintOptions.PrintType.All;
			Assert.False( clb.Enabled );

			dlg = new DialogPrintOptions( DialogPrintOptions.DialogueUse.Text_Print );
			clb = Find<CheckedListBox>( dlg, c => true );
			gbPage = Find<GroupBox>( dlg, g => ! g.Contains( clb ) );
			// Text printing has no page layout, so the page group stays disabled.
			Assert.False( gbPage.Enabled );
		}

		[Fact]
		public void StartSettings_TickingOnlySelectedRoundTrips()
		{
			DialogStartSettings		dlg = new DialogStartSettings();
			// Passing false for using only selected charts leaves the list disabled until the Only
			// ticked radio button is clicked.
			dlg.SetParameters( false, new string[] { "main", "second" }, new bool[] { false, true } );
			CheckedListBox			clb = Find<CheckedListBox>( dlg, c => true );
			Assert.False( clb.Enabled );

			Assert.Equal( DialogResult.OK, ShowAndClick( dlg, "Only ticked", "OK" ) );
			Assert.True( clb.Enabled );
			bool		bUseSelected;
			bool[]		abStates;
			dlg.GetParameters( out bUseSelected, out abStates );
			Assert.True( bUseSelected );
			Assert.Equal( new bool[] { false, true }, abStates );
		}

		[Fact]
		public void ConnectError_ButtonsAnswerRetryYesCancel()
		{
			// Each click closes its dialog, so every answer needs a new one: Retry gives Retry,
			// Choose interface gives Yes, and Quit gives Cancel.
			Assert.Equal( DialogResult.Retry, ShowAndClick( new DialogConnectError( "body", "title", DialogConnectError.MiddleButtonText.Quit ), "Retry" ) );
			Assert.Equal( DialogResult.Yes, ShowAndClick( new DialogConnectError( "body", "title", DialogConnectError.MiddleButtonText.Quit ), "Choose interface" ) );
			Assert.Equal( DialogResult.Cancel, ShowAndClick( new DialogConnectError( "body", "title", DialogConnectError.MiddleButtonText.Quit ), "Quit" ) );
		}

		[Fact]
		public void Splash_ShownUntilClosed()
		{
			// The splash screen needs an image file, so a blank 40 by 20 JPEG is written to a
			// temporary file.
			string		strImage = System.IO.Path.GetTempFileName();
			using( Bitmap bmp = new Bitmap( 40, 20 ) )
				bmp.Save( strImage, ImageFormat.Jpeg );
			SplashScreen.ShowSplashScreen( strImage, new string[0] );
			Assert.Contains( Application.OpenForms.Cast<Form>(), f => f is SplashScreen && f.Visible );
			SplashScreen.CloseForm();
			Assert.DoesNotContain( Application.OpenForms.Cast<Form>(), f => f is SplashScreen );
			System.IO.File.Delete( strImage );
		}
	}
}

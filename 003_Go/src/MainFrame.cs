/*
 * Builds and runs the main window of a flowchart editor and runner. It creates the toolbars,
 * menus, split panes and item editors in code, reads settings, opens and saves flowchart files,
 * prints flowcharts or their text listings, and drives runs, pauses, single steps and learn mode.
 * A periodic Win32.timeSetEvent timer posts FullTimerOnThisThread to the UI thread. Each tick
 * hands an input read and then an output write to the comms thread through two AutoResetEvents,
 * steps every ControlThread, and moves I/O between DS.m_ioMaster, DS.m_ioWindow and DS.m_ioAce.
 * SetToolbarAndMenuState works out which buttons and menu items are shown, enabled and checked
 * from m_nProgState, the connection flags and m_capIF, and the handlers that change state call it
 * afterwards. Interface and Ace changes stop that timer, rebuild the I/O buffers through
 * SetNewIOSize and SetNewCalibrationUse, then start it again, because SetNewIOSize refuses to run
 * while the timer is live.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Reflection;
using VelnoRa;
using JalreNex;

namespace Go
{
	/// <summary>
	/// InitialiseProgramedParts and MakeMenu build the controls in code, not InitializeComponent.
	/// The constructor therefore calls them after InitializeComponent and after it has loaded the
	/// toolbar preference flags they read.
	/// </summary>
	public class MainFrame : System.Windows.Forms.Form
	{
		/// <summary>
		/// Both lists get the icons of m_astrIconNames in the same order, so a tsbutton value is a
		/// valid ImageIndex in either. Only the 16-pixel list also receives the three level icons,
		/// at indices 29 to 31, which MakeMenu puts on the level menu item.
		/// </summary>
		private System.Windows.Forms.ImageList	m_ilToolBar32;
		private System.Windows.Forms.ImageList	m_ilToolBar16;

		public System.Windows.Forms.ToolStripContainer	m_tsContainer;
		public System.Windows.Forms.ToolStrip			m_tsMain;
		public System.Windows.Forms.ToolStrip			m_tsConnect;
		public System.Windows.Forms.ToolStripComboBox	m_tscbProcSel;
		public System.Windows.Forms.ToolStrip			m_tsFlowChart;
		public System.Windows.Forms.ToolStrip			m_tsStatus;		// combo box here
		/// <summary>
		/// Sized to the number of tsbutton values (32) and indexed by them. AssignButton fills the
		/// slots from New to DeleteSelected, and the Level1 to Level3 slots stay null. tsb_Click
		/// and SetIndividualToolbarState recognise a button by comparing its reference against
		/// these slots.
		/// </summary>
		private System.Windows.Forms.ToolStripItem[]	m_atsb;

		public System.Windows.Forms.ToolStripSeparator	m_tsbSep2;
		public System.Windows.Forms.ToolStripSeparator	m_tsbSep3;
		public System.Windows.Forms.ToolStripSeparator	m_tsbSep4;

		/// <summary>
		/// Loaded from AppDataStore in the constructor. A missing or unparsable value gives false
		/// for small icons and true for text. DoOptionsDialog changes and persists them, then
		/// reapplies them through ToolBar_ChangeIconSize and ToolBar_ChangeTextState.
		/// </summary>
		private bool	m_bToolbarSmallIcons;
		private bool	m_bToolbarDisplayText;

		public System.Windows.Forms.StatusStrip		m_ssStatus;
		/// <summary>
		/// Shows the prompt text sent by the flowchart editor's DisplayPrompt event.
		/// </summary>
		public System.Windows.Forms.ToolStripStatusLabel	m_tsStatusLabel;

		/// <summary>
		/// Layout: m_scLeftRight holds the flowchart editor on the left and m_scUpDown on the
		/// right. The top half of m_scUpDown has the design tabs (text listing and map). The bottom
		/// half has the run tabs (I/O and variables) and the hidden item editors.
		/// </summary>
		private System.Windows.Forms.SplitContainer		m_scLeftRight;
		private System.Windows.Forms.TabControl			m_tcDesign;
		private System.Windows.Forms.TabPage			m_tpProcedure;

		private System.Windows.Forms.SplitContainer		m_scUpDown;
		private System.Windows.Forms.TabPage			m_tpMap;

		private System.Windows.Forms.TabControl			m_tcRun;
		private System.Windows.Forms.TabPage			m_tpIO;
		private System.Windows.Forms.TabPage			m_tpVariable;

		/// <summary>
		/// One editing panel per flowchart item kind. All share the bottom right pane with the run
		/// tabs and stay hidden until m_ucFlowChart_FlowChartItemEditChanged shows the one matching
		/// DS.m_nFlowChartItemDisplayed.
		/// </summary>
		private UserControl_EditDecision					m_ucEdit_Decision;
		private UserControl_EditOutput						m_ucEdit_Output;
		private UserControl_EditProcess						m_ucEdit_Process;
		private UserControl_EditStart						m_ucEdit_Start;
		private UserControl_EditStop						m_ucEdit_Stop;
		private UserControl_EditText						m_ucEdit_Text;
		private ScrollableControl_Map						m_scMap;
		private UserControl_IO								m_ucIO;
		private UserControl_Variables						m_ucVariables;
		private ScrollableControl_EditFlowChart				m_scFlowChart;
		private ScrollableControl_Procedure					m_ucProcedure;

		/// <summary>
		/// Resource names of the toolbar icons, loaded with a "Go." prefix in
		/// InitialiseProgramedParts. Each entry's position is its image index, so this list must
		/// stay in step with the first 29 values of tsbutton.
		/// </summary>
		private readonly string[]							m_astrIconNames = {
															  "Tool_Bar_Icons.IconTBNew.ico",
															  "Tool_Bar_Icons.IconTBOpen.ico",
															  "Tool_Bar_Icons.IconTBSave.ico",
															  "Tool_Bar_Icons.IconTBPrint.ico",
															  "Tool_Bar_Icons.IconTBOptions.ico",
															  "Tool_Bar_Icons.IconTBStart.ico",
															  "Tool_Bar_Icons.IconTBStop.ico",
															  "Tool_Bar_Icons.IconTBPauseOn.ico",
															  "Tool_Bar_Icons.IconTBPauseOff.ico",
															  "Tool_Bar_Icons.IconTBSingleStep.ico",
															  "Tool_Bar_Icons.IconTBIFConnect.ico",
															  "Tool_Bar_Icons.IconTBIFDisconnect.ico",
															  "Tool_Bar_Icons.IconTBDownload.ico",
															  "Tool_Bar_Icons.IconTBAceConnect.ico",
															  "Tool_Bar_Icons.IconTBAceDisconnect.ico",
															  "Tool_Bar_Icons.IconTBShowACE.ico",
															  "Tool_Bar_Icons.IconTBHideACE.ico",
															  "Tool_Bar_Icons.IconTBAceReload.ico",
															  "Tool_Bar_Icons.IconTBLearnStart.ico",
															  "Tool_Bar_Icons.IconTBLearnStop.ico",
															  "Tool_Bar_Icons.IconTBSelection.ico",
															  "Tool_Bar_Icons.IconTBStartStop.ico",
															  "Tool_Bar_Icons.IconTBStartStop.ico",
															  "Tool_Bar_Icons.IconTBProcess.ico",
															  "Tool_Bar_Icons.IconTBOutput.ico",
															  "Tool_Bar_Icons.IconTBDecision.ico",
															  "Tool_Bar_Icons.IconTBConnectLine.ico",
															  "Tool_Bar_Icons.IconTBTextTool.ico",
															  "Tool_Bar_Icons.IconTBDeleteSel.ico" };

		//  new Enum controls the order in the image lists
		private enum tsbutton : int
		{
			New,
			Open,
			Save,
			Print,
			Options,
			Start,
			Stop,
			PauseOn,
			PauseOff,
			SingleStep,
			IFConnect,
			IFDisconnect,
			Download,
			AceConnect,
			AceDisconnect,
			AceShow,
			AceHide,
			AceReload,
			LearnStart,
			LearnStop,

			/// <summary>
			/// Flowchart tool buttons. NewProcedure and StopItem both draw the IconTBStartStop
			/// resource, which sits at positions 21 and 22 of m_astrIconNames.
			/// </summary>
			Selection,
			NewProcedure,
			StopItem,
			ProcessItem,
			OutputItem,
			DecisionItem,
			ConnectionLine,
			TextTool,
			DeleteSelected,

			/// <summary>
			/// No toolbar button is created for these, so they serve only as image indices into the
			/// 16-pixel list for MakeMenu.
			/// </summary>
			Level1,
			Level2,
			Level3
		}


		/// <summary>
		/// Stays true until near the end of MainFrame_Load. Until then tsb_Click ignores clicks,
		/// because the interface, timers and Ace form do not exist yet.
		/// </summary>
		private bool	m_bIgnoreToolbar = true;
		/// <summary>
		/// Used once, to post m_timerLoad_Tick with BeginInvoke so the start-up file opens after
		/// MainFrame_Load has returned.
		/// </summary>
		private delegate void ProgInitAction();

		public delegate void DrawDelegate();
		/// <summary>
		/// Both are posted with BeginInvoke from inside a timer tick. StopCode and LearnModeUpdate
		/// therefore run as separate UI messages after the tick has finished and released
		/// m_nInTimer.
		/// </summary>
		private DrawDelegate	m_delStopRun;
		private DrawDelegate	m_delLearnUpdate;
		/// <summary>
		/// Type of m_delCallTimer, which the Win32 timer callback posts so that
		/// FullTimerOnThisThread runs on the UI thread.
		/// </summary>
		private delegate void TimerDelegate();

		/// <summary>
		/// Comms handshake: the tick sets m_bCommsRead, signals m_areDoComms, does other UI work,
		/// then blocks on m_areCommsDone. threadComms sets m_areCommsDone after each read or write,
		/// whether it failed or not.
		/// </summary>
		private Thread			m_threadComms;
		private AutoResetEvent	m_areDoComms;
		private AutoResetEvent	m_areCommsDone;
		/// <summary>
		/// True asks threadComms for an input and analogue read, false for an output and motor
		/// write. Only the tick writes it, just before it sets m_areDoComms.
		/// </summary>
		private bool			m_bCommsRead;

		/// <summary>
		/// Set when the application config file cannot be read. MainFrame_Load closes the form once
		/// the splash screen is gone.
		/// </summary>
		private bool			m_bQuitApp;

		private Form_FlashHolder m_formFlash;
		/// <summary>
		/// True from the point m_formFlash_PropertiesRead accepts a loaded Ace until
		/// menuAceDisconnect_Click. It switches on Ace-based I/O sizing, labels, calibration and
		/// the copying of Ace-side I/O.
		/// </summary>
		private bool			m_bAceConnected;

		/// <summary>
		/// m_ch is built in MainFrame_Load from the Interface1, Interface2, ... config entries.
		/// m_cf is the object every open, read, write and close in this class goes through. It
		/// starts as a ControlSimInterface8 and is replaced by m_ch.NewInterface on load and after
		/// each interface choice.
		/// </summary>
		public ControlHandler	m_ch;
		public ControlBase		m_cf;

		/// <summary>
		/// Once the user agrees to carry on with a controller whose ID differs from
		/// m_capIF.nCorrectID, later connects skip the question. Only MainFrame_Load resets it.
		/// </summary>
		private bool			m_bIncorrectControllerAlreadyDisplayed;
		/// <summary>
		/// While enabled (from a successful menuIFConnect_Click until menuIFDisconnect_Click), it
		/// checks every 250 ms and disconnects after a comms error.
		/// </summary>
		private System.Windows.Forms.Timer	m_timerCommsMonitor;

		/// <summary>
		/// Capabilities of the current m_cf, reread each time m_cf is replaced. They give the I/O
		/// counts, whether connecting and downloading are possible, and the controller ID expected
		/// on connect.
		/// </summary>
		private ControlBase.Capabilities m_capIF;



		// Print Variables
		private System.Drawing.Printing.PrintDocument	m_prndoc;
		/// <summary>
		/// All three dialogs point at m_prndoc. The page settings chosen in page setup are
		/// therefore the ones PrintFlowChartCommon and PrintTextCommon read.
		/// </summary>
		private PageSetupDialog							m_setdlg;
		private PrintPreviewDialog						m_predlg;
		private PrintDialog								m_prndlg;

		/// <summary>
		/// Page range of the current job, numbered from 1. m_nPageNumber is the page PrintPage
		/// draws next, and it goes back to m_nStartPage after the last page.
		/// </summary>
		private int										m_nStartPage;
		private int										m_nEndPage;
		private int										m_nPageNumber;

		/// <summary>
		/// Flowcharts ticked for PrintType.Selected. The list is kept between print dialogs and
		/// rebuilt by ShowPrintDialog.
		/// </summary>
		private ArrayList								m_alSelectedPrintFlowcharts;// list of FlowChart
		/// <summary>
		/// Print scope and page layout last chosen in the print options dialog. They default to the
		/// current flowchart, all on one page.
		/// </summary>
		private DialogPrintOptions.PrintType			m_nFlowchartPrintType;
		private DialogPrintOptions.PageType				m_nFlowchartPageType;

		/// <summary>
		/// One drawing step of a print job. Several instructions can share a page number, as in the
		/// all-on-one layout. PrintPage runs every instruction for its page in list order, so the
		/// offsets add up through the accumulated transform.
		/// </summary>
		private class PrintInstructions
		{
			public FlowChart		m_fci;
			public bool				m_bFlowchart;		// if either flowchart or text
			public int				m_nPageNumber;
			public float			m_fScale;			// used only in FlowChart mode
			public RectangleF		m_rectfClip;		// in mm
			public PointF			m_ptfOffset;		// in mm

			public PrintInstructions( FlowChart fci, bool bFlowchart, int nPageNumber, float fScale, RectangleF rectfClip, PointF ptfOffset )
			{
				m_fci			= fci;
				m_bFlowchart	= bFlowchart;
				m_nPageNumber	= nPageNumber;
				m_fScale		= fScale;
				m_rectfClip		= rectfClip;
				m_ptfOffset		= ptfOffset;
			}
		}
		private ArrayList								m_alPrintInstructions;	// of class PrintInstructions

		/// <summary>
		/// Last folders used by the flowchart and Ace file dialogs, updated whenever a dialog
		/// succeeds. m_strOriginalAceLocation keeps the start-up Ace folder and is what
		/// "[LocalAceDirectory]" maps to on save and load. m_strOpenFileName is null until a file
		/// is opened or saved.
		/// </summary>
		public string									m_strSaveDataLocation;
		public string									m_strSaveAceLocation;
		public string									m_strOriginalAceLocation;
		public string									m_strOpenFileName;

		/// <summary>
		/// is the parameter file passed at the commandline (can be null)
		/// </summary>
		private string									m_strParameterFile;


		/// <summary>
		/// Run state as the toolbar sees it. Paused and Learn both leave DS.m_bRunning false, and
		/// the code sets DS.m_bRunning true only together with Running.
		/// </summary>
		private enum ProgState
		{
			Stopped,
			Running,
			Paused,
			Learn
		}
		private ProgState								m_nProgState;

		/// <summary>
		/// IfNeeded shows the save dialog only while there is no file name. Always shows it every
		/// time, as Save As does.
		/// </summary>
		private enum ShowDialogType
		{
			Always,
			IfNeeded
		}

		#region Menu Variables


		/// <summary>
		/// Each value indexes m_amenuItems. A parent of NullItem makes a top-level menu, Separator
		/// items are never stored, and EnumSize gives the array length.
		/// </summary>
		private enum MenuID
		{
			File,
			Edit,
			Settings,
			Debug,
			Help,

			FPPageSetup,
			FPPrintPreviewFC,
			FPPrintFC,
			FPPrintPreviewText,
			FPPrintText,

			FNew,
			FOpen,
			FSave,
			FSaveAs,
			FPrint,
			FInterface,
			FExit,

			ESelectAll,
			ECopy,
			EPaste,
			ECopyFC,
			ECopyText,

			ControllerCal,
			SOptions,
			SLimitDL,
			SSetLanguage,

			DStartSettings,
			DClearBP,
			DUseBP,
			DFollowFlowchart,

			DRunCurrent,
			DSStepCurrent,

			HHelp,
			HAbout,

			NullItem,
			Separator,

			EnumSize
		}

		/// <summary>
		/// Set only when the stored level cannot be parsed. The level dialog therefore appears on
		/// the first run and not once a value has been stored.
		/// </summary>
		private bool									m_bAskLevel;
		private ToolStripMenuItem[]						m_amenuItems;	// uses the MenuID enumname for accessing
		/// <summary>
		/// Flowcharts chosen in the start settings dialog. When m_bUseSelectedStarts is true, a
		/// full run starts only these and CommonStart skips the rest.
		/// </summary>
		private ArrayList								m_alSelectedStarts;	// list of FlowChart objects
		private bool									m_bUseSelectedStarts;
		/// <summary>
		/// Breakpoint use for the next run. It is toggled from the Debug menu and copied into
		/// DS.m_bAcknowledgeBreakpoints by each start.
		/// </summary>
		private bool									m_bMenuUseBreakpoint;

		#endregion

		// to cause FlowChart_StartChanged not to respond to change caused by name coming in from the combo
		private bool									m_bDontCauseIndexEvent_OnlyChangingName;

		/// <summary>
		/// When true, the followed thread of a running program switches the displayed flowchart
		/// whenever it moves into another one.
		/// </summary>
		private bool									m_bFollowFlowCharts;

		private System.ComponentModel.IContainer		components;

		/// <summary>
		/// Order matters here. Settings and the level must be known before InitialiseProgramedParts
		/// and MakeMenu build the controls and the menu. The comms thread starts before any real
		/// interface exists, but it only waits on m_areDoComms until a tick signals it.
		/// </summary>
		public MainFrame( string strParameterFile )
		{
			//
			// Required for Windows Form Designer support
			//
			m_strParameterFile = strParameterFile;

			m_bQuitApp = false;


			InitializeComponent();

			try
			{
				ApplicationConfigStrings.ReadInValues( LanguageObjects.GetObjectLocation( "AppConfig.txt" ) );
			}
			catch( Exception )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "APP_E1" ) );
				m_bQuitApp = true;
			}

			// default to left to right layout
			string	str = ApplicationConfigStrings.Get( "RightToLeft" );
			// Any value other than null, empty or "0" turns right-to-left layout on, both for the
			// message box helper and for this form.
			if( str == null || str == "" || str == "0" )
			{
				RTLHelp.RTL = false;
			}
			else
			{
				RTLHelp.RTL = true;
				this.RightToLeft = RightToLeft.Yes;
				this.RightToLeftLayout = true;
			}

			// bool.TryParse fails on a missing value as well as on text other than True or False.
			// Both cases fall back to the default and write it back, so the next start finds a
			// valid entry.
			if( ! bool.TryParse( AppDataStore.Get( "ToolBarSmallIcons" ), out m_bToolbarSmallIcons ) )
			{
				m_bToolbarSmallIcons = false;
				AppDataStore.Set( "ToolBarSmallIcons", m_bToolbarSmallIcons.ToString() );
			}
			if( ! bool.TryParse( AppDataStore.Get( "ToolbarDisplayText" ), out m_bToolbarDisplayText ) )
			{
				m_bToolbarDisplayText = true;
				AppDataStore.Set( "ToolbarDisplayText", m_bToolbarDisplayText.ToString() );
			}

			// Needs m_bToolbarSmallIcons and m_bToolbarDisplayText, which it applies while
			// creating the toolbars.
			InitialiseProgramedParts();


			LevelOptions.ReadLevelData();
			str = AppDataStore.Get( "Level" );

			int		nLevel;
			// Example: with no stored level, TryParse fails, nLevel becomes -1 and m_bAskLevel is
			// set. The range check below then turns it into 1 and stores "1".
			if( ! int.TryParse( str, out nLevel ) )
			{
				nLevel = -1;// to force ask level behaviour.
				m_bAskLevel = true;
			}

			// Only levels 0 and 1 are accepted. A stored "2" is replaced by 1, as an unparsable
			// value is, but without setting m_bAskLevel.
			if( nLevel < 0 || nLevel > 1 )
			{
				nLevel = 1;
				AppDataStore.Set( "Level", "1" );
			}
			LevelOptions.Level = nLevel;
			// MakeMenu reads LevelOptions.Level, which decides whether the breakpoint items appear
			// in the Debug menu.
			MakeMenu();



			// One PrintDocument serves page setup, preview and printing, and m_prndoc_PrintPage
			// draws every page of every job.
			m_prndoc = new PrintDocument();
			m_setdlg = new PageSetupDialog();
			m_predlg = new PrintPreviewDialog();
			m_prndlg = new PrintDialog();

			m_prndoc.PrintPage += new PrintPageEventHandler( this.m_prndoc_PrintPage );
			m_setdlg.Document = m_prndoc;
			m_predlg.Document = m_prndoc;
			m_prndlg.Document = m_prndoc;
			// EnableMetric lets the page setup dialog show margins in millimetres where the system
			// uses metric units.
			m_setdlg.EnableMetric = true;

			m_alSelectedPrintFlowcharts = new ArrayList();
			m_nFlowchartPrintType = DialogPrintOptions.PrintType.Current;
			m_nFlowchartPageType = DialogPrintOptions.PageType.AllOnOne; 

			m_alPrintInstructions = new ArrayList();

			SetFormTitle();
			m_strOpenFileName = null;
			DS.m_bDataDirty = false;

			m_nProgState = ProgState.Stopped;

			// These delegates are created once and reused on every tick and every learn update.
			m_delStopRun = new DrawDelegate( StopCode );
			m_delLearnUpdate = new DrawDelegate( LearnModeUpdate );
			m_delCallTimer = new TimerDelegate( FullTimerOnThisThread );
			// Both events start unsignalled, so threadComms blocks until the first tick with a
			// connected, error-free interface sets m_areDoComms.
			m_areDoComms = new AutoResetEvent( false );
			m_areCommsDone = new AutoResetEvent( false );
			// A foreground thread with an endless loop. MainFrame_FormClosing aborts it so that
			// the process can end.
			m_threadComms = new Thread( new ThreadStart( threadComms ) );
			m_threadComms.Start();

			// A starting interface, so SetNewIOSize and SetNewCalibrationUse have an m_cf to call
			// before MainFrame_Load replaces it with the configured one.
			m_cf = new ControlSimInterface8();
			SetNewIOSize();
			SetNewCalibrationUse();


			// Each colour is stored as the decimal ARGB integer that DoOptionsDialog writes, and
			// an empty entry selects the built-in default. For example, "-16777216" reads back as
			// opaque black.
			string	strColor;
			strColor = AppDataStore.Get( "Colour_SymbolStart" );
			if( string.IsNullOrEmpty( strColor ) )
				DS.m_colSymbolStart = DS.m_colSymbolStartDefault;
			else
				DS.m_colSymbolStart = Color.FromArgb( int.Parse( strColor ) );

			strColor = AppDataStore.Get( "Colour_SymbolProcedure" );
			if( string.IsNullOrEmpty( strColor ) )
				DS.m_colSymbolProcedure = DS.m_colSymbolProcedureDefault;
			else
				DS.m_colSymbolProcedure = Color.FromArgb( int.Parse( strColor ) );

			strColor = AppDataStore.Get( "Colour_SymbolNormal" );
			if( string.IsNullOrEmpty( strColor ) )
				DS.m_colSymbolNormal = DS.m_colSymbolNormalDefault;
			else
				DS.m_colSymbolNormal = Color.FromArgb( int.Parse( strColor ) );

			strColor = AppDataStore.Get( "Colour_SymbolSelected" );
			if( string.IsNullOrEmpty( strColor ) )
				DS.m_colSymbolSelected = DS.m_colSymbolSelectedDefault;
			else
				DS.m_colSymbolSelected = Color.FromArgb( int.Parse( strColor ) );

			strColor = AppDataStore.Get( "Colour_SymbolRunning" );
			if( string.IsNullOrEmpty( strColor ) )
				DS.m_colSymbolRunning = DS.m_colSymbolRunningDefault;
			else
				DS.m_colSymbolRunning = Color.FromArgb( int.Parse( strColor ) );

			strColor = AppDataStore.Get( "Colour_Line" );
			if( string.IsNullOrEmpty( strColor ) )
				DS.m_colLine = DS.m_colLineDefault;
			else
				DS.m_colLine = Color.FromArgb( int.Parse( strColor ) );

			// m_bMenuUseBreakpoint starts true, so runs stop at breakpoints until the Debug menu
			// toggles it off.
			m_alSelectedStarts = new ArrayList();
			m_bMenuUseBreakpoint = true;

			// Registers this form's sound forwarding handlers and the form itself in DS fields,
			// where code that only refers to DS can reach them.
			DS.m_delSoundPlay = new DS.Sound_PlayDelegate ( MainFrame_Sound_PlayHandler );
			DS.m_delSoundStop = new DS.Sound_StopDelegate ( MainFrame_Sound_StopHandler );
			DS.m_delIsPlaying = new DS.Sound_IsPlayingDelegate ( MainFrame_Sound_IsPlayingHandler );
			DS.m_formMainFrame = this;

			m_bFollowFlowCharts = false;

			m_bDontCauseIndexEvent_OnlyChangingName = false;
		}

		/// <summary>
		/// Finishes start-up once the window exists. It resolves the data folders, closes the
		/// splash screen, asks for the level, and chooses and opens the configured interface. It
		/// then creates the Ace form, starts the coordinating timer and posts the opening of a
		/// file.
		/// </summary>
		private void MainFrame_Load( object sender, System.EventArgs e )
		{
			if( RTLHelp.RTL )
			{
				// a work around because the RightToLeftLayout seems to only kick in on form load.
				m_tsMain.Left = m_tsContainer.TopToolStripPanel.Width - m_tsMain.Width - m_tsContainer.TopToolStripPanel.Margin.Right;
				m_tsStatus.Left = m_tsContainer.TopToolStripPanel.Width - m_tsStatus.Width - m_tsContainer.TopToolStripPanel.Margin.Right;
			}
			// A first pass gives the window button states while start-up continues. It runs again
			// once the interface has been chosen.
			SetToolbarAndMenuState();
			// Lets the window paint before the blocking steps that follow, such as the two-second
			// wait and the interface selection.
			Application.DoEvents();

			string	str;
			// The configured folder goes through FileNamePortable.TranslateToRealName. If the
			// resulting folder does not exist, the Personal special folder is used instead.
			str = ApplicationConfigStrings.Get( "LocalDataDirectory" );
			string	strPath;
			strPath = FileNamePortable.TranslateToRealName( str );
			if( Directory.Exists( strPath ) )
				m_strSaveDataLocation = strPath;
			else
				m_strSaveDataLocation = Environment.GetFolderPath( Environment.SpecialFolder.Personal );

			str = ApplicationConfigStrings.Get( "LocalAceDirectory" );
			strPath = FileNamePortable.TranslateToRealName( str );
			if( Directory.Exists( strPath ) )
				m_strSaveAceLocation = strPath;
			else
				m_strSaveAceLocation = Environment.GetFolderPath( Environment.SpecialFolder.Personal );

			// Kept apart from m_strSaveAceLocation, which the Ace dialogs change. That way
			// "[LocalAceDirectory]" in saved files always maps to the folder found at start-up.
			m_strOriginalAceLocation = m_strSaveAceLocation;

			// Without a debugger attached, the splash screen stays two more seconds, then it is
			// closed and this window is brought to the front.
			if( ! System.Diagnostics.Debugger.IsAttached )
			{
				Thread.Sleep( 2000 );
				SplashScreen.CloseForm();
				Activate();
			}

			// The close happens only after the splash screen is gone. Close raises FormClosing,
			// which stops the timer and aborts the comms thread.
			if( m_bQuitApp )
			{
				Close();
				return;
			}

			// If the level dialog is cancelled, the level the constructor chose and stored stays
			// in force.
			if( m_bAskLevel )
			{
				DialogAskLevel	dlg = new DialogAskLevel();

				dlg.Level = LevelOptions.Level;
				if( dlg.ShowDialog() == DialogResult.OK )
				{
					AppDataStore.Set( "Level", dlg.Level.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
					LevelOptions.Level = dlg.Level;
				}
			}
			// Applies the level to the variables tab and rebuilds the menu, whichever path set the
			// level.
			LevelChanged();


			#region SetupComms

			int 					n = 1;
			ArrayList				alIFTypes = new ArrayList();

			// Reads Interface1, Interface2, ... in turn, matching names to
			// ControlHandler.InterfaceTypes with case ignored. It stops at the first entry that
			// Enum.Parse rejects with an ArgumentException, such as an empty or unknown name.
			// Example: Interface1 and Interface2 valid and Interface3 unknown gives two types. An
			// unknown name in Interface2 ends the list at one, even if Interface3 is valid.
			while( true )
			{
				ControlHandler.InterfaceTypes	ifType;
				string	str2 = ApplicationConfigStrings.Get( "Interface" + n.ToString() );
				try
				{
					ifType = (ControlHandler.InterfaceTypes)Enum.Parse( typeof( ControlHandler.InterfaceTypes ), str2, true );
				}
				catch( ArgumentException )
				{
					break;
				}
				alIFTypes.Add( ifType );
				n++;
			}

			m_ch = new ControlHandler( "0", Program.m_strAppStartupPath,
				(ControlHandler.InterfaceTypes[])alIFTypes.ToArray( typeof( ControlHandler.InterfaceTypes ) ) );

			m_ch.SelectInterface( ControlHandler.ShowDialogue.ShowIfProblem );

			// Reset here, so each program start asks again about a mismatched controller the first
			// time an interface connects.
			m_bIncorrectControllerAlreadyDisplayed = false;
			m_cf = m_ch.NewInterface();
			// Capabilities are read before SetNewIOSize and SetNewCalibrationUse, which size the
			// I/O buffers from them. The coordinating timer has not started yet, as SetNewIOSize
			// requires.
			m_capIF = m_cf.GetCapabilities();
			SetToolbarAndMenuState();
			SetNewIOSize();
			SetNewCalibrationUse();

			DS.m_fontFCItems = new Font( this.Font.FontFamily, 7f );

			// start the comms
			m_timerCommsMonitor = new System.Windows.Forms.Timer();
			m_timerCommsMonitor.Tick += new EventHandler( m_timerCommsMonitor_Tick );
			m_timerCommsMonitor.Interval = 250;

			#endregion

			// From here toolbar clicks are acted on, and the connection, run and Ace flags start
			// cleared.
			m_bIgnoreToolbar = false;
			DS.m_bInterfaceConnected = false;
			DS.m_bRunning = false;
			m_bAceConnected = false;

			// Same rule as RightToLeft: null, empty or "0" means off, anything else means on.
			str = ApplicationConfigStrings.Get( "AceDebug" );
			bool bAceDebug;
			if( str == null || str == "" || str == "0" )
				bAceDebug = false;
			else
				bAceDebug = true;
			m_formFlash = new Form_FlashHolder( bAceDebug );
			// UserTriedToClose uses the same handler as the Ace disconnect button, so closing the
			// Ace window unloads the Ace.
			m_formFlash.MouseInOutChange += new Form_FlashHolder.delEH_GenUse(m_formFlash_MouseInOutChange);
			m_formFlash.PropertiesRead += new Form_FlashHolder.delEH_GenUse(m_formFlash_PropertiesRead);
			m_formFlash.RequestNewAce += new Form_FlashHolder.delEH_GenUse( m_formFlash_RequestNewAce );
			m_formFlash.UserTriedToClose += new Form_FlashHolder.delEH(menuAceDisconnect_Click);
			m_formFlash.EscapeCommand += new Form_FlashHolder.delEH_GenUse(m_formFlash_EscapeCommand);

			// The coordinating timer starts only after the interface, the I/O buffers and the Ace
			// form exist, because each tick uses all of them.
			CoordinatingTimer_Start();
			// Posted rather than called, so the file opens after MainFrame_Load returns and the
			// form is on screen.
			BeginInvoke( new ProgInitAction( m_timerLoad_Tick ) );
		}

		/// <summary>
		/// Opens the command-line file if there is one. When there is none, or GeneralOpen returns
		/// false (wrong extension or a read error), it creates an empty document with one new
		/// flowchart. When Program.m_nProgType is Connected, TestConnectedVersion then requires a
		/// reachable controller.
		/// </summary>
		private void m_timerLoad_Tick()
		{
			if( m_strParameterFile == null || ! GeneralOpen( m_strParameterFile ) )
				DoNew();

			TestConnectedVersion();
		}

		/// <summary>
		/// Closing is cancelled when the user cancels the save prompt. Otherwise the coordinating
		/// timer stops first, so no further tick waits on the comms thread that is about to be
		/// aborted.
		/// </summary>
		private void MainFrame_FormClosing( object sender, FormClosingEventArgs e )
		{
			if( ! CheckDirtyAndSave() )
			{
				e.Cancel = true;
				return;
			}
			CoordinatingTimer_Stop();
			m_threadComms.Abort();
		}

		/// <summary>
		/// Creates the toolbars, panels and editors in code in this order: image lists, tool strips
		/// and buttons, the procedure combo box, the status strip, then the nested split containers
		/// with their tabs and hidden item editors. Finally it sets both splitters to half the
		/// client area.
		/// </summary>
		private void InitialiseProgramedParts()
		{
			SuspendLayout();

			// IMAGELISTS
			// image list with the large icons
			m_ilToolBar32 = new System.Windows.Forms.ImageList();
			m_ilToolBar32.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			m_ilToolBar32.ImageSize = new System.Drawing.Size( 32, 32 );
			m_ilToolBar32.TransparentColor = System.Drawing.Color.Transparent;

			m_ilToolBar16 = new System.Windows.Forms.ImageList();
			m_ilToolBar16.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			m_ilToolBar16.ImageSize = new System.Drawing.Size( 16, 16 );
			m_ilToolBar16.TransparentColor = System.Drawing.Color.Transparent;

			// populate the image lists
			Assembly asm = Assembly.GetExecutingAssembly();
			// Each icon resource is read twice, once at 32 and once at 16 pixels, so both lists
			// end up with the same entries in the same order.
			foreach( string strIconName in m_astrIconNames )
			{
				Stream isIco = asm.GetManifestResourceStream( "Go." + strIconName );
				Icon icon32 = new Icon( isIco, 32, 32 );
				isIco = asm.GetManifestResourceStream( "Go." + strIconName );	// Icon( Stream ) may close the stream
				Icon icon16 = new Icon( isIco, 16, 16 );
				m_ilToolBar32.Images.Add( icon32 );
				m_ilToolBar16.Images.Add( icon16 );
			}

			// Level 16 icons
			m_ilToolBar16.Images.Add( new System.Drawing.Icon( this.GetType(), "Tool_Bar_Icons.Icon16TBLevel1.ico" ) );
			m_ilToolBar16.Images.Add( new System.Drawing.Icon( this.GetType(), "Tool_Bar_Icons.Icon16TBLevel2.ico" ) );
			m_ilToolBar16.Images.Add( new System.Drawing.Icon( this.GetType(), "Tool_Bar_Icons.Icon16TBLevel3.ico" ) );


			// CREATE CONTROLS
			m_tsContainer			= new ToolStripContainer();
			m_tsContainer.Dock		= DockStyle.Fill;

			m_tsMain				= new System.Windows.Forms.ToolStrip();
			m_tsMain.ShowItemToolTips = true;
			m_tsConnect				= new System.Windows.Forms.ToolStrip();
			m_tsConnect.ShowItemToolTips = true;
			m_tsFlowChart			= new System.Windows.Forms.ToolStrip();
			m_tsFlowChart.ShowItemToolTips = true;
			ToolBar_ChangeIconSize();// this sets up the image sets in each image list

			m_atsb = new System.Windows.Forms.ToolStripItem[ Enum.GetValues( typeof( tsbutton ) ).Length ];
			// Each button gets the same tsb_Click handler and takes its image from its strip's
			// image list at its tsbutton index.
			AssignButton(  tsbutton.New, MT.LU( "MES_TB_NEW" ), MT.LU( "MES_TB_TT_NEW" ) );
			AssignButton(  tsbutton.Open, MT.LU( "MES_TB_OPEN" ), MT.LU( "MES_TB_TT_OPEN" ) );
			AssignButton(  tsbutton.Save, MT.LU( "MES_TB_SAVE" ), MT.LU( "MES_TB_TT_SAVE" ) );
			AssignButton(  tsbutton.Print, MT.LU( "MES_TB_PRINT" ), MT.LU( "MES_TB_TT_PRINT" ) );
			AssignButton( tsbutton.Options, MT.LU( "MES_TB_OPTNS" ), MT.LU( "MES_TB_TT_OPTNS" ) );

			AssignButton(  tsbutton.Start, MT.LU( "MES_TB_STRT" ), MT.LU( "MES_TB_TT_STRT" ) );
			AssignButton(  tsbutton.Stop, MT.LU( "MES_TB_STOP" ), MT.LU( "MES_TB_TT_STOP" ) );
			AssignButton(  tsbutton.PauseOn, MT.LU( "MES_TB_PSON" ), MT.LU( "MES_TB_TT_PSON" ) );
			AssignButton(  tsbutton.PauseOff, MT.LU( "MES_TB_RESUME" ), MT.LU( "MES_TB_TT_RESUME" ) );
			AssignButton(  tsbutton.SingleStep, MT.LU( "MES_TB_SSTEP" ), MT.LU( "MES_TB_TT_SSTEP" ) );

			AssignButton(  tsbutton.IFConnect, MT.LU( "MES_TB_IFCON" ), MT.LU( "MES_TB_TT_IFCON" ) );
			AssignButton(  tsbutton.IFDisconnect, MT.LU( "MES_TB_IFDIS" ), MT.LU( "MES_TB_TT_IFDIS" ) );
			AssignButton(  tsbutton.Download, MT.LU( "MES_TB_DWNLD" ), MT.LU( "MES_TB_TT_DWNLD" ) );
			AssignButton(  tsbutton.AceConnect, MT.LU( "MES_TB_ACECON" ), MT.LU( "MES_TB_TT_ACECON" ) );
			AssignButton(  tsbutton.AceDisconnect, MT.LU( "MES_TB_ACEDIS" ), MT.LU( "MES_TB_TT_ACEDIS" ) );
			AssignButton(  tsbutton.AceShow, MT.LU( "MES_TB_SHOWACE" ), MT.LU( "MES_TB_TT_SHOWACE" ) );
			AssignButton(  tsbutton.AceHide, MT.LU( "MES_TB_HIDEACE" ), MT.LU( "MES_TB_TT_HIDEACE" ) );
			AssignButton(  tsbutton.AceReload, MT.LU( "MES_TB_ACERELOAD" ), MT.LU( "MES_TB_TT_ACERELOAD" ) );
			AssignButton(  tsbutton.LearnStart, MT.LU( "MES_TB_LEARNSTART" ), MT.LU( "MES_TB_TT_LEARNSTART" ) );
			AssignButton(  tsbutton.LearnStop, MT.LU( "MES_TB_LEARNSTOP" ), MT.LU( "MES_TB_TT_LEARNSTOP" ) );

			AssignButton( tsbutton.Selection, MT.LU( "MES_TB_FCSEL" ), MT.LU( "MES_TB_TT_FCSEL" ) );
			AssignButton( tsbutton.NewProcedure, MT.LU( "MES_TB_FCNEWPROC" ), MT.LU( "MES_TB_TT_FCNEWPROC" ) );
			AssignButton( tsbutton.StopItem, MT.LU( "MES_TB_FCSTOP" ), MT.LU( "MES_TB_TT_FCSTOP" ) );
			AssignButton( tsbutton.ProcessItem, MT.LU( "MES_TB_FCPROC" ), MT.LU( "MES_TB_TT_FCPROC" ) );
			AssignButton( tsbutton.OutputItem, MT.LU( "MES_TB_FCOUTP" ), MT.LU( "MES_TB_TT_FCOUTP" ) );
			AssignButton( tsbutton.DecisionItem, MT.LU( "MES_TB_FCDEC" ), MT.LU( "MES_TB_TT_FCDEC" ) );
			AssignButton( tsbutton.ConnectionLine, MT.LU( "MES_TB_FCLINE" ), MT.LU( "MES_TB_TT_FCLINE" ) );
			AssignButton( tsbutton.TextTool, MT.LU( "MES_TB_FCTEXT" ), MT.LU( "MES_TB_TT_FCTEXT" ) );
			AssignButton( tsbutton.DeleteSelected, MT.LU( "MES_TB_FCDEL" ), MT.LU( "MES_TB_TT_FCDEL" ) );

			// add these in the order top to bottom
			m_tsbSep2 = new System.Windows.Forms.ToolStripSeparator();
			m_tsbSep3 = new System.Windows.Forms.ToolStripSeparator();
			m_tsbSep4 = new System.Windows.Forms.ToolStripSeparator();

			// ADD CONTROLS TO toolstrips
			ToolStripItemCollection	ts = m_tsMain.Items;
			// Item order within each AddRange is the order on screen. SetIndividualToolbarState
			// later shows only one button of each pair, such as Start and Stop, PauseOn and
			// PauseOff, or LearnStart and LearnStop.
			ts.AddRange(  new System.Windows.Forms.ToolStripItem[] {
				m_atsb[ (int)tsbutton.New ],
				m_atsb[ (int)tsbutton.Open ],
				m_atsb[ (int)tsbutton.Save ],
				m_atsb[ (int)tsbutton.Print ],
				m_atsb[ (int)tsbutton.Options ] } );

			ts = m_tsConnect.Items;
			ts.AddRange(  new System.Windows.Forms.ToolStripItem[] {
				m_atsb[ (int)tsbutton.Start ],
				m_atsb[ (int)tsbutton.Stop ],
				m_atsb[ (int)tsbutton.PauseOn ],
				m_atsb[ (int)tsbutton.PauseOff ],
				m_atsb[ (int)tsbutton.SingleStep ],
				m_tsbSep2,
				m_atsb[ (int)tsbutton.IFConnect ],
				m_atsb[ (int)tsbutton.IFDisconnect ],
				m_atsb[ (int)tsbutton.Download ],
				m_tsbSep3,
				m_atsb[ (int)tsbutton.AceConnect ],
				m_atsb[ (int)tsbutton.AceDisconnect ],
				m_atsb[ (int)tsbutton.AceShow ],
				m_atsb[ (int)tsbutton.AceHide ],
				m_atsb[ (int)tsbutton.AceReload ],
				m_tsbSep4,
				m_atsb[ (int)tsbutton.LearnStart ],
				m_atsb[ (int)tsbutton.LearnStop ] } );

			ts = m_tsFlowChart.Items;
			ts.AddRange(  new System.Windows.Forms.ToolStripItem[] {
				m_atsb[ (int)tsbutton.Selection ],
				m_atsb[ (int)tsbutton.NewProcedure ],
				m_atsb[ (int)tsbutton.OutputItem ],
				m_atsb[ (int)tsbutton.ProcessItem ],
				m_atsb[ (int)tsbutton.DecisionItem ],
				m_atsb[ (int)tsbutton.StopItem ],
				m_atsb[ (int)tsbutton.ConnectionLine ],
				m_atsb[ (int)tsbutton.TextTool ],
				m_atsb[ (int)tsbutton.DeleteSelected ]
				} );

			// Runs after the buttons are on the strips, because it walks each strip's Items.
			ToolBar_ChangeTextState();

			//
			// combobox start chooser
			m_tscbProcSel = new System.Windows.Forms.ToolStripComboBox();
			// DropDownList allows no typing. Its SelectedIndex is used directly as an index into
			// DS.m_alFlowCharts throughout this class, so entries are added and removed only in
			// step with that list.
			m_tscbProcSel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// determine the maximum width needed to show a typical name
			Graphics		grfx;
			int				nBigSize;
			grfx = CreateGraphics();
			// The width is measured from a long sample text in the combo's font, leaving room for
			// long procedure names.
			nBigSize = (int)grfx.MeasureString( "ProcedureInGerman: Blah blah blah blah. Blah blah blah blah. Spare", m_tscbProcSel.Font ).Width;
			grfx.Dispose();
			m_tscbProcSel.Size = new Size( nBigSize, 32 );
			m_tscbProcSel.SelectedIndexChanged += new System.EventHandler( m_tscbProcSel_SelectedIndexChanged );

			m_tsStatus = new System.Windows.Forms.ToolStrip();
			m_tsStatus.Items.Add( m_tscbProcSel );

			// The joining order on row 0 is reversed for right-to-left layout. m_tsStatus with the
			// combo goes on row 1, and the flowchart tools go on the left panel.
			if( RTLHelp.RTL )
			{
				m_tsContainer.TopToolStripPanel.Join( m_tsMain, 0 );
				m_tsContainer.TopToolStripPanel.Join( m_tsConnect, 0 );
			}
			else
			{
				m_tsContainer.TopToolStripPanel.Join( m_tsConnect, 0 );
				m_tsContainer.TopToolStripPanel.Join( m_tsMain, 0 );
			}
			m_tsContainer.TopToolStripPanel.Join( m_tsStatus, 1 );
			m_tsContainer.LeftToolStripPanel.Join( m_tsFlowChart );


			// add status bar in the bottom panel
			m_ssStatus						= new StatusStrip();
			m_tsStatusLabel					= new ToolStripStatusLabel();
			m_ssStatus.Items.Add( m_tsStatusLabel );

			m_tsContainer.BottomToolStripPanel.Controls.Add( m_ssStatus );
			Controls.Add( m_tsContainer );

			// main parts of the client area
			m_scLeftRight = new SplitContainer();
			m_scLeftRight.Dock = DockStyle.Fill;
			m_tsContainer.ContentPanel.Controls.Add( m_scLeftRight );

			m_scFlowChart					= new ScrollableControl_EditFlowChart();
			m_scFlowChart.Dock				= DockStyle.Fill;
			m_scLeftRight.Panel1.Controls.Add( m_scFlowChart );
			// Editor events feed the rest of the window. Selection state refreshes the toolbars,
			// prompts go to the status label, name changes go to the combo, item changes go to the
			// map and text view, and the item being edited decides which editor panel shows.
			m_scFlowChart.SelectedItemStateChanged += new ScrollableControl_EditFlowChart.delEH(m_ucFlowChart_SelectedItemStateChanged);
			m_scFlowChart.DisplayPrompt += new ScrollableControl_EditFlowChart.delEH_GenUse(m_ucFlowChart_DisplayPrompt);
			m_scFlowChart.StartChanged += new ScrollableControl_EditFlowChart.delEH(m_ucFlowChart_StartChanged);
			m_scFlowChart.ItemChanged += new ScrollableControl_EditFlowChart.delEH_GenUse(m_ucFlowChart_ItemChanged);
			m_scFlowChart.FlowChartItemEditChanged += new ScrollableControl_EditFlowChart.delEH(m_ucFlowChart_FlowChartItemEditChanged);
			m_scFlowChart.FlowChartSizeChanged += new ScrollableControl_EditFlowChart.delEH(m_ucFlowChart_FlowChartSizeChanged);
			m_scFlowChart.FlowChartDeleteEntire += new ScrollableControl_EditFlowChart.delEH(m_ucFlowChart_FlowChartDeleteEntire);
			m_scFlowChart.PostItemSelected += new ScrollableControl_EditFlowChart.delEH(m_ucFlowChart_PostItemSelected);
			// The editor's SelectNewFlowChart and the map's StartClicked both go to
			// m_ucMap_StartClicked, which selects the flowchart by index in the combo.
			m_scFlowChart.SelectNewFlowChart += new ScrollableControl_EditFlowChart.delEH_GenUse(m_ucMap_StartClicked);
			m_scFlowChart.SelectionsChanged += new ScrollableControl_EditFlowChart.delEH(m_scFlowChart_SelectionsChanged);

			m_tcDesign						= new TabControl();
			m_tpProcedure					= new TabPage( MT.LU( "MES_TAB2" ) );
			m_tpProcedure.UseVisualStyleBackColor = true;
			m_tcDesign.Controls.Add( m_tpProcedure );
			m_tcDesign.Dock					= DockStyle.Fill;
			m_ucProcedure					= new ScrollableControl_Procedure();
			m_ucProcedure.Dock				= DockStyle.Fill;
			m_ucProcedure.SelectionChanged += new ScrollableControl_Procedure.delEH_GenUse(m_ucProcedure_SelectionChanged);
			m_tpProcedure.Controls.Add( m_ucProcedure );

			m_scUpDown						= new SplitContainer();
			m_scUpDown.Dock					= DockStyle.Fill;
			m_scUpDown.Orientation			= Orientation.Horizontal;
			// Both halves of m_scUpDown share Panel1_Paint to get a 3D border.
			m_scUpDown.Panel1.Paint			+= new PaintEventHandler( Panel1_Paint );
			m_scUpDown.Panel2.Paint			+= new PaintEventHandler( Panel1_Paint );

			m_tpMap							= new TabPage( MT.LU( "MES_TAB1" ) );
			m_tpMap.UseVisualStyleBackColor = true;
			m_tcDesign.Controls.Add( m_tpMap );
			m_scMap							= new ScrollableControl_Map();
			m_scMap.Dock					= DockStyle.Fill;
			m_tpMap.Controls.Add( m_scMap );
			m_scMap.StartClicked += new ScrollableControl_Map.StartClickedEventHandler( m_ucMap_StartClicked );
			m_scUpDown.Panel1.Controls.Add( m_tcDesign );

			m_tcRun							= new TabControl();
			m_tpIO							= new TabPage ( MT.LU( "MES_TAB3" ) );
			m_tpVariable					= new TabPage( MT.LU( "MES_TAB4" ) );
			m_tpIO.UseVisualStyleBackColor	= true;
			m_tpVariable.UseVisualStyleBackColor = true;
			m_tcRun.Controls.Add( m_tpIO );
			m_tcRun.Controls.Add( m_tpVariable );
			m_tcRun.Dock					= DockStyle.Fill;
			m_ucIO							= new UserControl_IO();
			m_ucIO.Dock						= DockStyle.Fill;
			m_tpIO.Controls.Add( m_ucIO );
			m_ucVariables = new UserControl_Variables();
			m_ucVariables.Dock				= DockStyle.Fill;
			m_tpVariable.Controls.Add ( m_ucVariables );
			m_scUpDown.Panel2.Controls.Add( m_tcRun );

			// The six item editors share the bottom panel with m_tcRun and start hidden. All of
			// them report EditFinished to one handler.
			m_ucEdit_Decision				= new UserControl_EditDecision();
			m_ucEdit_Decision.Visible		= false;
			m_ucEdit_Decision.EditFinished += new UserControl_EditDecision.EditFinishedEventHandler(m_ucEdit_All_EditFinished);
			m_scUpDown.Panel2.Controls.Add( m_ucEdit_Decision );

			m_ucEdit_Output					= new UserControl_EditOutput();
			m_ucEdit_Output.Visible			= false;
			m_ucEdit_Output.EditFinished += new UserControl_EditOutput.EditFinishedEventHandler(m_ucEdit_All_EditFinished);
			m_scUpDown.Panel2.Controls.Add( m_ucEdit_Output );

			m_ucEdit_Process				= new UserControl_EditProcess();
			m_ucEdit_Process.Visible		= false;
			m_ucEdit_Process.EditFinished += new UserControl_EditProcess.EditFinishedEventHandler(m_ucEdit_All_EditFinished);
			m_scUpDown.Panel2.Controls.Add( m_ucEdit_Process );

			m_ucEdit_Start					= new UserControl_EditStart();
			m_ucEdit_Start.Visible			= false;
			m_ucEdit_Start.EditFinished += new UserControl_EditStart.EditFinishedEventHandler(m_ucEdit_All_EditFinished);
			m_scUpDown.Panel2.Controls.Add( m_ucEdit_Start );

			m_ucEdit_Stop					= new UserControl_EditStop();
			m_ucEdit_Stop.Visible			= false;
			m_ucEdit_Stop.EditFinished += new UserControl_EditStop.EditFinishedEventHandler(m_ucEdit_All_EditFinished);
			m_scUpDown.Panel2.Controls.Add( m_ucEdit_Stop );

			m_ucEdit_Text					= new UserControl_EditText();
			m_ucEdit_Text.Visible			= false;
			m_ucEdit_Text.EditFinished += new UserControl_EditText.EditFinishedEventHandler(m_ucEdit_All_EditFinished);
			m_scUpDown.Panel2.Controls.Add( m_ucEdit_Text );

			m_scLeftRight.Panel2.Controls.Add( m_scUpDown );

			ResumeLayout();

			// SET SIZES AND POSITIONS
			Rectangle		rect = ClientRectangle;
			// The splitters are set after ResumeLayout from the client size at this moment, so
			// each pane starts at half.
			m_scLeftRight.SplitterDistance = rect.Width / 2;
			Rectangle		rectWork = Screen.GetWorkingArea( this );
			m_scUpDown.SplitterDistance = rect.Height / 2;
		}

		/// <summary>
		/// Creates a button with its image above its text and stores it in m_atsb at its tsbutton
		/// index. The image index equals that enum value.
		/// </summary>
		private void AssignButton( tsbutton nTsbIndex, string strText, string strTT )
		{
			ToolStripButton		tsb = new ToolStripButton();

			tsb.ImageIndex		= (int)nTsbIndex;
			tsb.Text			= strText;
			tsb.ToolTipText		= strTT;
			tsb.Click			+= tsb_Click;
			tsb.TextImageRelation = TextImageRelation.ImageAboveText;

			m_atsb[ (int)nTsbIndex ] = tsb;
		}

		/// <summary>
		/// Same as AssignButton, but makes a split button with the given drop-down attached.
		/// </summary>
		private void AssignDDButton( tsbutton nTsbIndex, string strText, string strTT, ToolStripDropDown tsdd )
		{
			ToolStripSplitButton	tsb = new ToolStripSplitButton();

			tsb.ImageIndex		= (int)nTsbIndex;
			tsb.Text			= strText;
			tsb.ToolTipText		= strTT;
			tsb.Click			+= tsb_Click;
			tsb.TextImageRelation = TextImageRelation.ImageAboveText;
			tsb.DropDown		= tsdd;

			m_atsb[ (int)nTsbIndex ] = tsb;
		}

		/// <summary>
		/// Swaps each strip's image list and image scaling size together, so the icon set and the
		/// drawn size agree: 16 for small icons, 32 otherwise.
		/// </summary>
		private void ToolBar_ChangeIconSize()
		{
			if( m_bToolbarSmallIcons )
			{
				m_tsMain.SuspendLayout();
				m_tsMain.ImageList = m_ilToolBar16;
				m_tsMain.ImageScalingSize = new Size( 16, 16 );
				m_tsMain.ResumeLayout();

				m_tsConnect.SuspendLayout();
				m_tsConnect.ImageList = m_ilToolBar16;
				m_tsConnect.ImageScalingSize = new Size( 16, 16 );
				m_tsConnect.ResumeLayout();

				m_tsFlowChart.SuspendLayout();
				m_tsFlowChart.ImageList = m_ilToolBar16;
				m_tsFlowChart.ImageScalingSize = new Size( 16, 16 );
				m_tsFlowChart.ResumeLayout();
			}
			else
			{
				m_tsMain.SuspendLayout();
				m_tsMain.ImageList = m_ilToolBar32;
				m_tsMain.ImageScalingSize = new Size( 32, 32 );
				m_tsMain.ResumeLayout();

				m_tsConnect.SuspendLayout();
				m_tsConnect.ImageList = m_ilToolBar32;
				m_tsConnect.ImageScalingSize = new Size( 32, 32 );
				m_tsConnect.ResumeLayout();

				m_tsFlowChart.SuspendLayout();
				m_tsFlowChart.ImageList = m_ilToolBar32;
				m_tsFlowChart.ImageScalingSize = new Size( 32, 32 );
				m_tsFlowChart.ResumeLayout();
			}
		}

		/// <summary>
		/// Only ToolStripButton items change. Separators fail the cast and keep their display
		/// style.
		/// </summary>
		private void ToolBar_ChangeTextState()
		{
			if( m_bToolbarDisplayText )
			{
				foreach( ToolStripItem b in m_tsMain.Items )
				{ 
					ToolStripButton	tsb = b as ToolStripButton;
					if( tsb != null )
						tsb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				}
				foreach( ToolStripItem b in m_tsConnect.Items )
				{ 
					ToolStripButton	tsb = b as ToolStripButton;
					if( tsb != null )
						tsb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				}
				foreach( ToolStripItem b in m_tsFlowChart.Items )
				{ 
					ToolStripButton	tsb = b as ToolStripButton;
					if( tsb != null )
						tsb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				}
			}
			else
			{
				foreach( ToolStripItem b in m_tsMain.Items )
				{ 
					ToolStripButton	tsb = b as ToolStripButton;
					if( tsb != null )
						tsb.DisplayStyle = ToolStripItemDisplayStyle.Image;
				}
				foreach( ToolStripItem b in m_tsConnect.Items )
				{ 
					ToolStripButton	tsb = b as ToolStripButton;
					if( tsb != null )
						tsb.DisplayStyle = ToolStripItemDisplayStyle.Image;
				}
				foreach( ToolStripItem b in m_tsFlowChart.Items )
				{ 
					ToolStripButton	tsb = b as ToolStripButton;
					if( tsb != null )
						tsb.DisplayStyle = ToolStripItemDisplayStyle.Image;
				}
			}
		}

		/// <summary>
		/// Used for both halves of m_scUpDown; the sender is the panel being painted.
		/// </summary>
		private void Panel1_Paint( object sender, PaintEventArgs e )
		{
			SplitterPanel	spl = (SplitterPanel)sender;
			Rectangle		rect;
			rect = new Rectangle();
			rect = spl.ClientRectangle;
			ControlPaint.DrawBorder3D( e.Graphics, rect );
		}

		/// <summary>
		/// Example: an open file Lift.Go gives the title "Lift.Go - " followed by the application
		/// title text. With no file, only the title text shows.
		/// </summary>
		public void SetFormTitle()
		{
			string	str;
			if( m_strOpenFileName == null )
			{
				str = MT.LU( "APP_TITLE" );
			}
			else
			{
				string	strTitle = MT.LU( "APP_TITLE" );
				str = Path.GetFileName( m_strOpenFileName ) + " - " + strTitle;
			}
			Text = str;
		}


		/// <summary>
		/// Builds a fresh MenuStrip on each call and swaps it in for the current one. Calling it
		/// again after a level change therefore drops the breakpoint items at level 0 and adds them
		/// at level 1. Items not built at the current level stay null in m_amenuItems.
		/// </summary>
		private void MakeMenu()
		{
			m_amenuItems = new ToolStripMenuItem[ (int)( MenuID.EnumSize ) ];

			AddMenuItem( MenuID.File,			MT.LU( "MNU_F_POP" ),			null,
				MenuID.NullItem );
				AddMenuItem( MenuID.FNew,			MT.LU( "MNU_F_N" ),				new EventHandler( menuNew_Click ), MenuID.File );
				AddMenuItem( MenuID.FOpen,			MT.LU( "MNU_F_O" ),				new EventHandler( menuOpen_Click ), MenuID.File );
				AddMenuItem( MenuID.FSave,			MT.LU( "MNU_F_S" ),				new EventHandler( menuSave_Click ), MenuID.File );
				AddMenuItem( MenuID.FSaveAs,		MT.LU( "MNU_F_SA" ),			new EventHandler( menuSaveAs_Click ), MenuID.File );
				AddMenuItem( MenuID.Separator,		null,							null, MenuID.File );
				AddMenuItem( MenuID.FPrint,			MT.LU( "MNU_F_P" ),				null, MenuID.File );
					AddMenuItem( MenuID.FPPageSetup,		MT.LU( "MNU_F_P_PS" ),			new EventHandler( this.menuPageSetup_Click ), MenuID.FPrint );
					AddMenuItem( MenuID.FPPrintFC,			MT.LU( "MNU_F_P_PF" ),			new EventHandler( this.menuPrintGraph_Click ), MenuID.FPrint );
					AddMenuItem( MenuID.FPPrintPreviewFC,	MT.LU( "MNU_F_P_PPF" ),			new EventHandler( this.menuPrintPreviewGraph_Click ), MenuID.FPrint );
					AddMenuItem( MenuID.FPPrintText,		MT.LU( "MNU_F_P_PT" ),			new EventHandler( this.menuPrintText_Click ), MenuID.FPrint );
					AddMenuItem( MenuID.FPPrintPreviewText,	MT.LU( "MNU_F_P_PPT" ),			new EventHandler( this.menuPrintPreviewText_Click ), MenuID.FPrint );
				AddMenuItem( MenuID.Separator,		null,							null, MenuID.File );
				AddMenuItem( MenuID.FInterface,		MT.LU( "MNU_F_I" ),				new EventHandler( this.menuSelInt_Click ), MenuID.File );
				AddMenuItem( MenuID.Separator,		null,							null, MenuID.File );
				AddMenuItem( MenuID.FExit,			MT.LU( "MNU_F_EX" ),			new EventHandler( this.menuExit_Click ), MenuID.File );

			AddMenuItem( MenuID.Edit,			MT.LU( "MNU_E_POP" ),			null, MenuID.NullItem );
				AddMenuItem( MenuID.ESelectAll,	MT.LU( "MNU_E_SELA" ),			new EventHandler( menuSelectAll_Click ), MenuID.Edit );
				AddMenuItem( MenuID.ECopy,		MT.LU( "MNU_E_COPY" ),			new EventHandler( menuCopy_Click ), MenuID.Edit );
				AddMenuItem( MenuID.EPaste,		MT.LU( "MNU_E_PASTE" ),			new EventHandler( menuPaste_Click ), MenuID.Edit );
				AddMenuItem( MenuID.ECopyFC,	MT.LU( "MNU_E_FTOC" ),			new EventHandler( menuCopyFC_Click ), MenuID.Edit );
				AddMenuItem( MenuID.ECopyText,	MT.LU( "MNU_E_TTOC" ),			new EventHandler( menuCopyText_Click ), MenuID.Edit );

			AddMenuItem( MenuID.Settings,	MT.LU( "MNU_S_POP" ),			null,	MenuID.NullItem );
				AddMenuItem( MenuID.SOptions,	MT.LU( "MNU_S_OPT" ),			new EventHandler( menuDisplayOptions_Click ),	MenuID.Settings );
				AddMenuItem( MenuID.ControllerCal, MT.LU( "MNU_S_SCS" ),		new EventHandler( this.menuSettingsControllerCal_Click ), MenuID.Settings );
				AddMenuItem( MenuID.SLimitDL,		MT.LU( "MNU_S_LDL" ),		new EventHandler( menuSettingsLimitDownload_Click ),	MenuID.Settings );
				// The set-language item exists only when LanguageObjects.ShowLanguageMenu is true,
				// so its slot may be null.
				if( LanguageObjects.ShowLanguageMenu )
				{
					AddMenuItem( MenuID.Separator,	null,						null,	MenuID.Settings );
					AddMenuItem( MenuID.SSetLanguage, MT.LU( "MNU_S_SETLAN" ),	new EventHandler( menuSetLanguage_Click ),	MenuID.Settings );
				}

			AddMenuItem( MenuID.Debug, MT.LU( "MNU_D_POP" ), null, MenuID.NullItem );
				AddMenuItem( MenuID.DStartSettings, MT.LU( "MNU_D_SS" ), new EventHandler(menuSettingsStart_Click), MenuID.Debug );
				// The breakpoint items exist only above level 0. At level 0 the DUseBP and
				// DClearBP slots are null, and code reading them checks for that.
				if( LevelOptions.Level > 0)
				{
					AddMenuItem( MenuID.DUseBP, MT.LU( "MNU_D_UB" ), new EventHandler(menuUseBreakpoints_Click), MenuID.Debug );
					AddMenuItem( MenuID.DClearBP, MT.LU( "MNU_D_CB" ), new EventHandler(menuSettingsClearBreakPoints_Click), MenuID.Debug );
				}
				AddMenuItem( MenuID.DFollowFlowchart, MT.LU( "MNU_D_FFC" ), new EventHandler(menuFollowFlowchart_Click), MenuID.Debug );
				// Debug_Click replaces these two fixed texts each time the menu opens, filling in
				// the current procedure name.
				AddMenuItem( MenuID.DRunCurrent, "Run Current Program", new EventHandler(StartCurrentOnly_Click), MenuID.Debug );
				AddMenuItem( MenuID.DSStepCurrent, "Single Step Current Program", new EventHandler(SStepCurrentOnly_Click), MenuID.Debug );

			AddMenuItem( MenuID.Help, MT.LU( "MNU_H_POP" ), null, MenuID.NullItem );
				AddMenuItem( MenuID.HHelp, MT.LU( "MNU_H_H" ), new EventHandler(menuShowHelp_Click), MenuID.Help );
				AddMenuItem( MenuID.HAbout, MT.LU( "MNU_H_A" ), new EventHandler(menuAbout_Click), MenuID.Help );

			MenuStrip			ms = new MenuStrip();
			ms.Items.Add( m_amenuItems[ (int)MenuID.File ] );
			ms.Items.Add( m_amenuItems[ (int)MenuID.Edit ] );
			ms.Items.Add( m_amenuItems[ (int)MenuID.Settings ] );
			ms.Items.Add( m_amenuItems[ (int)MenuID.Debug ] );
			ms.Items.Add( m_amenuItems[ (int)MenuID.Help ] );
			// Hooked to DropDownOpening, not Click, so the texts and check mark refresh just
			// before the Debug menu appears.
			m_amenuItems[ (int)MenuID.Debug ].DropDownOpening += new EventHandler( Debug_Click );

			ToolStripMenuItem	menuLevel = new ToolStripMenuItem( MT.LU( "MNU_LEVEL" ) );
			ms.Items.Add( menuLevel );

			// Level 0 shows the Level1 icon and level 1 shows the Level2 icon; any other level
			// keeps Level1.
			int		nIcon = (int)tsbutton.Level1;
			switch( LevelOptions.Level )
			{
				case 0:		nIcon = (int)tsbutton.Level1;	break;
				case 1:		nIcon = (int)tsbutton.Level2;	break;
				default:								break;
			}
			menuLevel.Image = m_ilToolBar16.Images[ nIcon ];
			// Clicking the level item toggles between the two levels through menuLevel_Click.
			menuLevel.Click += new EventHandler(menuLevel_Click);
			menuLevel.ToolTipText = MT.LU( "MNU_LEVEL_TT" );
			ms.ShowItemToolTips = true;
			menuLevel.Alignment = ToolStripItemAlignment.Right;

			SuspendLayout();
			// The previous strip is removed before the new one is added. On the first call there
			// is no earlier strip.
			Controls.Remove( MainMenuStrip );
			MainMenuStrip	= ms;
			Controls.Add( ms );
			ResumeLayout();
		}


		/// <summary>
		/// Runs as the Debug menu opens. Example: with procedure "Main" selected, both run texts
		/// are formatted with "Main"; with nothing selected, with an empty string.
		/// </summary>
		private void Debug_Click(object sender, System.EventArgs e)
		{
			int			nIndex;
			nIndex = m_tscbProcSel.SelectedIndex;
			string		strName;
			if( nIndex >= 0 )
			{
				FlowChart	fci = (FlowChart)DS.m_alFlowCharts[ nIndex ];
				strName = fci.ProcName;
			}
			else
				strName = "";
			m_amenuItems[ (int)MenuID.DRunCurrent ].Text = string.Format( MT.LU( "MNU_D_RC" ), strName );
			m_amenuItems[ (int)MenuID.DSStepCurrent ].Text = string.Format( MT.LU( "MNU_D_SSC" ), strName );

			if( m_amenuItems[ (int)MenuID.DFollowFlowchart ] != null )
				m_amenuItems[ (int)MenuID.DFollowFlowchart ].Checked = m_bFollowFlowCharts;
		}

		/// <summary>
		/// Creates item nThis under the parent nAddTo. If the parent was never created, the call
		/// does nothing, so whole sub-menus of a skipped parent are dropped too. A separator is
		/// added to its parent but not stored, so m_amenuItems[Separator] stays null. A top-level
		/// item (parent NullItem) is stored but not attached; MakeMenu adds it to the strip.
		/// </summary>
		private void AddMenuItem( MenuID nThis, string str, System.EventHandler evh, MenuID nAddTo )
		{
			if( nAddTo != MenuID.NullItem )
				if( m_amenuItems[ (int)nAddTo ] == null )
					return;
			
			if( nThis == MenuID.Separator )
			{
				ToolStripItem	tsep = new ToolStripSeparator();
				if( nAddTo != MenuID.NullItem )
					m_amenuItems[ (int)nAddTo ].DropDownItems.Add( tsep );
			}
			else
			{
				m_amenuItems[ (int)nThis ] = new ToolStripMenuItem();
				m_amenuItems[ (int)nThis ].Text = str;

				if( evh != null )
					m_amenuItems[ (int)nThis ].Click += evh;

				if( nAddTo != MenuID.NullItem )
					m_amenuItems[ (int)nAddTo ].DropDownItems.Add( m_amenuItems[ (int)nThis ] );
			}
		}

		/// <summary>
		/// Refreshes the three tool strips and then copies button states into the menu, so the menu
		/// follows the buttons. The suspend and resume calls cut down relayout while many items
		/// change.
		/// </summary>
		public void SetToolbarAndMenuState()
		{
			m_tsContainer.TopToolStripPanel.SuspendLayout();
			m_tsMain.SuspendLayout();
			m_tsStatus.SuspendLayout();
			SetIndividualToolbarState( m_tsMain );
			SetIndividualToolbarState( m_tsConnect );
			SetIndividualToolbarState( m_tsFlowChart );
			m_tsMain.ResumeLayout();
			m_tsStatus.ResumeLayout();
			m_tsContainer.TopToolStripPanel.ResumeLayout();

			// Must come after the toolbar pass, because it copies Enabled and Visible from m_atsb.
			SetMenuGreyStates();
		}

		/// <summary>
		/// Sets each known button on the strip from the run state, connection flags, capabilities
		/// and editor mode. Separators and other non-button items cast to null and match no branch.
		/// Editing tools need the program Stopped, and the item tools also need a selected
		/// procedure.
		/// </summary>
		private void SetIndividualToolbarState( ToolStrip ts )
		{
			foreach( ToolStripItem b in ts.Items )
			{
				ToolStripButton	tsb = b as ToolStripButton;

				if( tsb == m_atsb[ (int)tsbutton.New ] ||
					tsb == m_atsb[ (int)tsbutton.Open ] )
				{
					if( m_nProgState != ProgState.Stopped )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
				}
				else if( tsb == m_atsb[ (int)tsbutton.Start ] )// start is really a Run Start
				{
					// Start shows whenever nothing runs, but it is greyed in Learn mode, so no run
					// can start while learning.
					if( m_nProgState == ProgState.Stopped || m_nProgState == ProgState.Learn )
					{
						tsb.Visible = true;
						if( m_nProgState == ProgState.Stopped )
							tsb.Enabled = true;
						else
							tsb.Enabled = false;
					}
					else
						tsb.Visible = false;
				}
				else if( tsb == m_atsb[ (int)tsbutton.Stop ] )
				{
					if( m_nProgState == ProgState.Stopped || m_nProgState == ProgState.Learn )
						tsb.Visible = false;
					else
					{
						tsb.Visible = true;
						tsb.Checked = true;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.PauseOn ] )
				{
					if( m_nProgState == ProgState.Paused )
						tsb.Visible = false;
					else
					{
						tsb.Visible = true;
						if( m_nProgState == ProgState.Stopped || m_nProgState == ProgState.Learn )
							tsb.Enabled = false;
						else
							tsb.Enabled = true;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.PauseOff ] )
				{
					if( m_nProgState != ProgState.Paused )
						tsb.Visible = false;
					else
					{
						tsb.Visible = true;
						tsb.Checked = true;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.SingleStep ] )
				{
					if( m_nProgState == ProgState.Running || m_nProgState == ProgState.Learn )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
				}
				else if( tsb == m_atsb[ (int)tsbutton.IFConnect ] )
				{
					if( DS.m_bInterfaceConnected )
						tsb.Visible = false;
					else
					{
						tsb.Visible = true;
						// Connect needs both an interface that can connect and a stopped program.
						if( m_capIF.bCanConnect && m_nProgState == ProgState.Stopped )
							tsb.Enabled = true;
						else
							tsb.Enabled = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.IFDisconnect ] )
				{
					if( DS.m_bInterfaceConnected )
					{
						tsb.Visible = true;
						tsb.Checked = true;
					}
					else
						tsb.Visible = false;
				}
				else if( tsb == m_atsb[ (int)tsbutton.Download ] )
				{
					if( m_capIF.bSupportsDownLoad && m_nProgState == ProgState.Stopped )
						tsb.Enabled = true;
					else
						tsb.Enabled = false;
				}
				else if( tsb == m_atsb[ (int)tsbutton.AceConnect ] )
				{
					if( m_bAceConnected )
						tsb.Visible = false;
					else
					{
						tsb.Visible = true;
						if( m_nProgState == ProgState.Stopped )
							tsb.Enabled = true;
						else
							tsb.Enabled = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.AceDisconnect ] )
				{
					if( m_bAceConnected )
					{
						tsb.Visible = true;
						if( m_nProgState == ProgState.Stopped )
							tsb.Enabled = true;
						else
							tsb.Enabled = false;
					}
					else
						tsb.Visible = false;
				}
				else if( tsb == m_atsb[ (int)tsbutton.AceShow ] )
				{
					// AceShow and AceHide follow m_formFlash.Visible, so exactly one of them shows
					// while an Ace is connected.
					if( m_bAceConnected )
					{
						if( m_formFlash.Visible )
							tsb.Visible = false;
						else
						{
							tsb.Visible = true;
							tsb.Enabled = true;
						}
					}
					else
					{
						tsb.Visible = false;
						tsb.Enabled = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.AceHide ] )
				{
					if( m_bAceConnected )
					{
						if( ! m_formFlash.Visible )
							tsb.Visible = false;
						else
						{
							tsb.Visible = true;
							tsb.Enabled = true;
						}
					}
					else
					{
						tsb.Visible = false;
						tsb.Enabled = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.AceReload ] )
				{
					if( m_bAceConnected )
					{
						tsb.Visible = m_formFlash.Visible;
						if( m_nProgState == ProgState.Stopped )
							tsb.Enabled = true;
						else
							tsb.Enabled = false;
					}
					else
					{
						tsb.Visible = false;
						tsb.Enabled = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.LearnStart ] )
				{
					if( m_nProgState != ProgState.Learn )
					{
						tsb.Visible = true;
						if( m_nProgState == ProgState.Stopped )
							tsb.Enabled = true;
						else
							tsb.Enabled = false;
					}
					else
						tsb.Visible = false;
				}
				else if( tsb == m_atsb[ (int)tsbutton.LearnStop ] )
				{
					if( m_nProgState != ProgState.Learn )
						tsb.Visible = false;
					else
					{
						tsb.Visible = true;
						tsb.Checked = true;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.NewProcedure ] )
				{
					if( m_nProgState != ProgState.Stopped )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
				}
				else if( tsb == m_atsb[ (int)tsbutton.Selection ] )
				{
					if( m_nProgState != ProgState.Stopped )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					// The checked tool mirrors the editor's mode: Selection in selection mode,
					// each item tool while adding that item type, and the line tool in connection
					// mode.
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.SelectionMode )
						tsb.Checked = true;
					else
						tsb.Checked = false;
				}
				else if( tsb == m_atsb[ (int)tsbutton.StopItem ] )
				{
					if( m_nProgState != ProgState.Stopped || m_tscbProcSel.SelectedIndex == -1 )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.AddingFlowChartItem &&
						m_scFlowChart.FlowChartAddingItem == ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddStop )
					{
						tsb.Checked = true;
					}
					else
					{
						tsb.Checked = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.ProcessItem ] )
				{
					if( m_nProgState != ProgState.Stopped || m_tscbProcSel.SelectedIndex == -1 )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.AddingFlowChartItem &&
						m_scFlowChart.FlowChartAddingItem == ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddProcess )
					{
						tsb.Checked = true;
					}
					else
					{
						tsb.Checked = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.OutputItem ] )
				{
					if( m_nProgState != ProgState.Stopped || m_tscbProcSel.SelectedIndex == -1 )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.AddingFlowChartItem &&
						m_scFlowChart.FlowChartAddingItem == ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddOutput )
					{
						tsb.Checked = true;
					}
					else
					{
						tsb.Checked = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.DecisionItem ] )
				{
					if( m_nProgState != ProgState.Stopped || m_tscbProcSel.SelectedIndex == -1 )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.AddingFlowChartItem &&
						m_scFlowChart.FlowChartAddingItem == ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddDecision )
					{
						tsb.Checked = true;
					}
					else
					{
						tsb.Checked = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.ConnectionLine ] )
				{
					if( m_nProgState != ProgState.Stopped || m_tscbProcSel.SelectedIndex == -1 )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.Connection )
					{
						tsb.Checked = true;
					}
					else
					{
						tsb.Checked = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.TextTool ] )
				{
					if( m_nProgState != ProgState.Stopped || m_tscbProcSel.SelectedIndex == -1 )
						tsb.Enabled = false;
					else
						tsb.Enabled = true;
					if( m_scFlowChart.FlowChartState == ScrollableControl_EditFlowChart.FlowChartStateType.AddingFlowChartItem &&
						m_scFlowChart.FlowChartAddingItem == ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddText )
					{
						tsb.Checked = true;
					}
					else
					{
						tsb.Checked = false;
					}
				}
				else if( tsb == m_atsb[ (int)tsbutton.DeleteSelected ] )
				{
					// Delete is enabled only when the program is stopped and the editor reports a
					// selection.
					if( m_nProgState != ProgState.Stopped )
						tsb.Enabled = false;
					else
					if( m_scFlowChart.ItemsSelected )
						tsb.Enabled = true;
					else
						tsb.Enabled = false;
				}

			}
		}

		/// <summary>
		/// Each menu slot is null-checked because the level and language settings decide which
		/// items exist. Run Current is enabled exactly when the Start button is visible, which is
		/// when the program is stopped or learning.
		/// </summary>
		private void SetMenuGreyStates()
		{
			if( m_amenuItems[ (int)MenuID.FNew ] != null )
				m_amenuItems[ (int)MenuID.FNew ].Enabled = m_atsb[ (int)tsbutton.New ].Enabled;
			if( m_amenuItems[ (int)MenuID.FOpen ] != null )
				m_amenuItems[ (int)MenuID.FOpen ].Enabled = m_atsb[ (int)tsbutton.Open ].Enabled;
			if( m_amenuItems[ (int)MenuID.FInterface ] != null )
				m_amenuItems[ (int)MenuID.FInterface ].Enabled = ! DS.m_bInterfaceConnected;

			// Paste needs at least one entry in DS.m_alCopyList.
			if( m_amenuItems[ (int)MenuID.EPaste ] != null )
				m_amenuItems[ (int)MenuID.EPaste ].Enabled = ! ( DS.m_alCopyList.Count == 0 );

			if( m_amenuItems[ (int)MenuID.SLimitDL ] != null )
			{
				m_amenuItems[ (int)MenuID.SLimitDL ].Enabled = m_capIF.bSupportsDownLoad;
				m_amenuItems[ (int)MenuID.SLimitDL ].Checked = DS.m_bLimitToDownload;
			}

			if( m_amenuItems[ (int)MenuID.DUseBP ] != null )
				m_amenuItems[ (int)MenuID.DUseBP ].Checked = m_bMenuUseBreakpoint;

			if( m_amenuItems[ (int)MenuID.DRunCurrent ] != null )
			{
				m_amenuItems[ (int)MenuID.DRunCurrent ].Enabled = m_atsb[ (int)tsbutton.Start ].Visible;
			}
		}



		private void m_ucFlowChart_SelectedItemStateChanged( object sender, EventArgs e )
		{
			SetToolbarAndMenuState();
		}

		private void m_ucFlowChart_DisplayPrompt( object sender, EventArgsGeneralUse e )
		{
			m_tsStatusLabel.Text = e.strP11;
		}

		/// <summary>
		/// Replaces the selected combo entry with the flowchart's current ProcName, with the flag
		/// raised only around the assignment. The selected index is used unchecked, so a procedure
		/// must be selected.
		/// </summary>
		private void m_ucFlowChart_StartChanged( object sender, EventArgs e )
		{
			int				nIndex = m_tscbProcSel.SelectedIndex;
			string			strName = ((FlowChart)DS.m_alFlowCharts[ nIndex ]).ProcName;

			m_bDontCauseIndexEvent_OnlyChangingName = true;
			m_tscbProcSel.Items[ nIndex ] = strName;
			m_bDontCauseIndexEvent_OnlyChangingName = false;
		}

		/// <summary>
		/// An edited item changes its flowchart's map picture and the text listing, so both are
		/// refreshed.
		/// </summary>
		private void m_ucFlowChart_ItemChanged( object sender, EventArgsGeneralUse e )
		{
			m_scMap.UpdateFlowChart( e.fc );
			m_ucProcedure.UpdateFlowChart();
		}

		private void m_scFlowChart_SelectionsChanged( object sender, EventArgs e )
		{
			m_ucProcedure.UpdateFlowChart();
		}

		/// <summary>
		/// Shows the editor for the item kind in DS.m_nFlowChartItemDisplayed and hides the run
		/// tabs while it is up. With None, every editor is hidden and the run tabs return. Layout
		/// is suspended so the swap happens in one relayout.
		/// </summary>
		private void m_ucFlowChart_FlowChartItemEditChanged( object sender, EventArgs e )
		{
			if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.None )
			{
				m_scUpDown.Panel2.SuspendLayout();
				m_ucEdit_Decision.Visible		= false;
				m_ucEdit_Output.Visible			= false;
				m_ucEdit_Process.Visible		= false;
				m_ucEdit_Start.Visible			= false;
				m_ucEdit_Stop.Visible			= false;
				m_ucEdit_Text.Visible			= false;
				m_tcRun.Visible					= true;
				m_scUpDown.Panel2.ResumeLayout( true );
			}
			else
			{
				m_scUpDown.Panel2.SuspendLayout();
				m_ucEdit_Decision.Visible		= false;
				m_ucEdit_Output.Visible			= false;
				m_ucEdit_Process.Visible		= false;
				m_ucEdit_Start.Visible			= false;
				m_ucEdit_Stop.Visible			= false;
				m_ucEdit_Text.Visible			= false;
				m_tcRun.Visible					= false;
				if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.Decision )
				{
					// Only the decision editor receives the interface capabilities as well as the
					// item's parameters.
					m_ucEdit_Decision.Param		= DS.m_fcdParams;
					m_ucEdit_Decision.SetControlCapabilities( m_capIF );
					m_ucEdit_Decision.Visible	= true;
				}
				else if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.Output )
				{
					m_ucEdit_Output.Param = DS.m_fcoParams;
					m_ucEdit_Output.Visible = true;
				}
				else if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.Process )
				{
					m_ucEdit_Process.Param = DS.m_fcpParams;
					m_ucEdit_Process.Visible = true;
				}
				else if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.Start )
				{
					m_ucEdit_Start.Param = DS.m_fcstParams;
					m_ucEdit_Start.Visible = true;
				}
				else if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.Stop )
				{
					m_ucEdit_Stop.Param = DS.m_fcspParams;
					m_ucEdit_Stop.Visible = true;
				}
				else if( DS.m_nFlowChartItemDisplayed == ScrollableControl_EditFlowChart.FlowChartItem.Text )
				{
					m_ucEdit_Text.Param = DS.m_fctParams;
					m_ucEdit_Text.Visible = true;
				}
				m_scUpDown.Panel2.ResumeLayout( true );
			}
		}

		private void m_ucFlowChart_FlowChartSizeChanged( object sender, EventArgs e )
		{
			m_scMap.RePositionFlowCharts();
		}

		/// <summary>
		/// All editors report here. The dialog result carried in nP0 goes to RemoveSelection, which
		/// ends the edit.
		/// </summary>
		private void m_ucEdit_All_EditFinished(object sender, EventArgsDialogResult e)
		{
			m_scFlowChart.RemoveSelection( e.nP0 );
		}

		/// <summary>
		/// Moves focus into whichever editor was just made visible, checking them in a fixed order.
		/// </summary>
		private void m_ucFlowChart_PostItemSelected(object sender, EventArgs e)
		{
			if( m_ucEdit_Decision.Visible )
				m_ucEdit_Decision.Focus();
			else if( m_ucEdit_Output.Visible )
				m_ucEdit_Output.Focus();
			else if( m_ucEdit_Process.Visible )
				m_ucEdit_Process.Focus();
			else if( m_ucEdit_Start.Visible )
				m_ucEdit_Start.Focus();
			else if( m_ucEdit_Stop.Visible )
				m_ucEdit_Stop.Focus();
			else if( m_ucEdit_Text.Visible )
				m_ucEdit_Text.Focus();
		}

		/// <summary>
		/// Selecting lines in the text view selects the matching items in the flowchart editor.
		/// </summary>
		private void m_ucProcedure_SelectionChanged( object sender, EventArgsGeneralUse e )
		{
			m_scFlowChart.SelectExternallyRequestedItems( e.fcib );
		}

		/// <summary>
		/// Single dispatcher for every toolbar button, matched by reference against m_atsb. Clicks
		/// before start-up finishes are dropped, and the Print button runs flowchart printing.
		/// </summary>
		private void tsb_Click(object sender, System.EventArgs e)
		{
			if( m_bIgnoreToolbar )
				return;
			if( sender == m_atsb[ (int)tsbutton.New ] )
			{
				menuNew_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.Open ] )
			{
				menuOpen_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.Save ] )
			{
				menuSave_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.Print ] )
			{
				menuPrintGraph_Click( sender, e );
				return;
			}

			if( sender == m_atsb[ (int)tsbutton.Start ] )
			{
				menuStart_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.Stop ] )
			{
				menuStop_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.PauseOn ] )
			{
				menuPauseOn_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.PauseOff ] )
			{
				menuPauseOff_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.SingleStep ] )
			{
				menuSingleStep_Click( sender, e );
				return;
			}

			if( sender == m_atsb[ (int)tsbutton.IFConnect ] )
			{
				menuIFConnect_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.IFDisconnect ] )
			{
				menuIFDisconnect_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.Download ] )
			{
				menuIFDownload_Click( sender, e );
				return;
			}

			if( sender == m_atsb[ (int)tsbutton.AceConnect ] )
			{
				menuAceConnect_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.AceDisconnect ] )
			{
				menuAceDisconnect_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.AceShow ] )
			{
				menuAceShow_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.AceHide ] )
			{
				menuAceHide_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.AceReload ] )
			{
				menuAceReload_Click( sender, e );
				return;
			}

			if( sender == m_atsb[ (int)tsbutton.Options ] )
			{
				menuDisplayOptions_Click( sender, e );
				return;
			}

			if( sender == m_atsb[ (int)tsbutton.LearnStart ] )
			{
				menuLearnStart_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.LearnStop ] )
			{
				menuLearnStop_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.NewProcedure ] )
			{
				menuNewProc_Click( sender, e );
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.Selection ] )
			{
				FlowChartToSelection();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.StopItem ] )
			{
				FlowChartToAddStop();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.ProcessItem ] )
			{
				FlowChartToAddProcess();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.OutputItem ] )
			{
				FlowChartToAddOutput();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.DecisionItem ] )
			{
				FlowChartToAddDecision();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.ConnectionLine ] )
			{
				FlowChartToAddConnection();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.TextTool ] )
			{
				FlowChartToAddText();
				return;
			}
			if( sender == m_atsb[ (int)tsbutton.DeleteSelected ] )
			{
				FlowChartDeleteSelected();
				return;
			}
		}

		/// <summary>
		/// Form-level shortcuts: Escape, Ctrl+A, Ctrl+C and Ctrl+V go to the flowchart editor and
		/// are reported as handled. Enter confirms the open item editor as if OK were clicked. When
		/// no editor is open, or the text editor is open, Enter is passed on unchanged.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
		{
			if( keyData == Keys.Escape )
			{
				m_scFlowChart.EscapeKeyPressed();
				return true;
			}
			if( keyData == ( Keys.Control | Keys.A ) )
			{
				m_scFlowChart.SelectAll();
				return true;
			}
			if( keyData == ( Keys.Control | Keys.C ) )
			{
				m_scFlowChart.CopySelected();
				return true;
			}
			if( keyData == ( Keys.Control | Keys.V ) )
			{
				m_scFlowChart.PasteSelected();
				return true;
			}
			if( keyData == Keys.Enter )
			{
				switch( DS.m_nFlowChartItemDisplayed )
				{
					case ScrollableControl_EditFlowChart.FlowChartItem.None:
						return base.ProcessCmdKey (ref msg, keyData);
					case ScrollableControl_EditFlowChart.FlowChartItem.Decision:
						m_ucEdit_Decision.ActAsIfOKClicked();
						break;
					case ScrollableControl_EditFlowChart.FlowChartItem.Output:
						m_ucEdit_Output.ActAsIfOKClicked();
						break;
					case ScrollableControl_EditFlowChart.FlowChartItem.Process:
						m_ucEdit_Process.ActAsIfOKClicked();
						break;
					case ScrollableControl_EditFlowChart.FlowChartItem.Start:
						m_ucEdit_Start.ActAsIfOKClicked();
						break;
					case ScrollableControl_EditFlowChart.FlowChartItem.Stop:
						m_ucEdit_Stop.ActAsIfOKClicked();
						break;
					case ScrollableControl_EditFlowChart.FlowChartItem.Text:
						return base.ProcessCmdKey (ref msg, keyData);
				}
				return true;
			}

			return base.ProcessCmdKey (ref msg, keyData);
		}

		/// <summary>
		/// Toggles between levels 0 and 1: (0 + 1) % 2 = 1 and (1 + 1) % 2 = 0. The new level is
		/// stored in invariant culture and applied at once.
		/// </summary>
		public void menuLevel_Click(object sender, System.EventArgs e)
		{
			LevelOptions.Level = ( LevelOptions.Level + 1 ) % 2;
			AppDataStore.Set( "Level", LevelOptions.Level.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
			LevelChanged();
		}

		/// <summary>
		/// Level 0 removes the variables tab and level 1 shows it; the Contains checks keep the tab
		/// from being added twice. The menu is rebuilt because its Debug items depend on the level.
		/// </summary>
		private void LevelChanged()
		{
			if( LevelOptions.Level > 0 )
			{
				if( ! m_tcRun.Controls.Contains( m_tpVariable ) )
					m_tcRun.Controls.Add( m_tpVariable );
			}
			else
			{
				if( m_tcRun.Controls.Contains( m_tpVariable ) )
					m_tcRun.Controls.Remove( m_tpVariable );
			}
			MakeMenu();
			SetToolbarAndMenuState();
		}

		private void menuNew_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDirtyAndSave() )
				return;
			DoNew();
		}

		/// <summary>
		/// Clears everything and adds one empty flowchart. The dirty flag set by adding it is then
		/// cleared, so an untouched new document does not ask to be saved.
		/// </summary>
		private void DoNew()
		{
			ClearAllData();
			menuNewProc_Click( this, new EventArgs() );// will set dirty flag
			DS.m_bDataDirty = false;
		}

		/// <summary>
		/// Closes any open item editor with Cancel first. Then it points the editor and text view
		/// at null before clearing the map, the combo and DS.m_alFlowCharts, resets selected starts
		/// and the file name, and restarts start numbering at 1.
		/// </summary>
		private void ClearAllData()
		{
			if( DS.m_nFlowChartItemDisplayed != ScrollableControl_EditFlowChart.FlowChartItem.None )
				m_scFlowChart.RemoveSelection( DialogResult.Cancel );
			m_scFlowChart.PointToNewProcedure( null );
			m_ucProcedure.PointToNewProcedure( null );
			m_scFlowChart.AutoScrollPosition = new Point( 0, 0 );
			m_scMap.ClearAllFlowCharts();
			m_tscbProcSel.Items.Clear();
			DS.m_alFlowCharts.Clear();
			DS.Vars_RunTimeInit();
			m_ucVariables.UpdateData();
			m_bUseSelectedStarts = false;
			m_alSelectedStarts.Clear();
			m_strOpenFileName = null;
			SetFormTitle();
			DS.m_nStartNumber = 1;
		}

		/// <summary>
		/// Switches the editor and text view to the flowchart at the combo's index, which is also
		/// its index in DS.m_alFlowCharts; -1 shows none. A half-finished editor action is
		/// cancelled first, with the same call the Escape key makes.
		/// </summary>
		private void m_tscbProcSel_SelectedIndexChanged(object sender, EventArgs e)
		{
			if( m_bDontCauseIndexEvent_OnlyChangingName )
				return;

			m_scFlowChart.EscapeKeyPressed();

			int		nIndex = m_tscbProcSel.SelectedIndex;
			FlowChart	flowchart;

			if( nIndex >= 0 )
				flowchart = (FlowChart)DS.m_alFlowCharts[ nIndex ];
			else
				flowchart = null;
			m_scFlowChart.PointToNewProcedure( flowchart );
			m_ucProcedure.PointToNewProcedure( flowchart );
		}

		/// <summary>
		/// nP0 is a flowchart index. Setting the combo fires m_tscbProcSel_SelectedIndexChanged,
		/// which performs the switch.
		/// </summary>
		private void m_ucMap_StartClicked( object sender, EventArgsGeneralUse e )
		{
			int		nIndex = e.nP0;
			m_tscbProcSel.SelectedIndex = nIndex;
		}

		/// <summary>
		/// Shows the flowchart that contains fcib by finding its position in DS.m_alFlowCharts and
		/// selecting that combo entry.
		/// </summary>
		private void ChangeDisplayTo( FlowChartItemBase fcib )
		{
			// find the start and use that
			int					n = 0;
			foreach( FlowChart flowchart in DS.m_alFlowCharts )
			{
				if( flowchart.m_alFCI.Contains( fcib ) )
					break;
				++n;
			}
			m_tscbProcSel.SelectedIndex = n;
		}

		/// <summary>
		/// Writes DS.m_auTimes to times.txt in Unicode and opens it. Each row starts with its index
		/// right-aligned in three characters. The first value is the time since the previous row's
		/// column 0, and the next ten are times from this row's column 0 to its columns 1 to 10,
		/// all through TtoS.
		/// </summary>
		private void menuTiming_Click(object sender, System.EventArgs e)
		{
			ulong		uFreq = 0ul;
			Win32.QueryPerformanceFrequency( out uFreq );
			using( StreamWriter wr = new StreamWriter( "times.txt", false, Encoding.Unicode ) )
			{
				string	str;
				for( int n = 0; n < DS.m_auTimes.GetLength( 0 ); n++ )
				{
					if( n < 10 )
						str = string.Format( "  {0} ", n );
					else if( n < 100 )
						str = string.Format( " {0} ", n );
					else
						str = string.Format( "{0} ", n );

					if( n > 0 )
						str += TtoS( DS.m_auTimes[ n - 1, 0 ], DS.m_auTimes[ n, 0 ], uFreq );
					else
						str += "       ";
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 1 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 2 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 3 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 4 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 5 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 6 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 7 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 8 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 9 ], uFreq );
					str += TtoS( DS.m_auTimes[ n, 0 ], DS.m_auTimes[ n, 10 ], uFreq );
					wr.WriteLine( str );
				}
			}
			System.Diagnostics.Process.Start( @"times.txt" );
		}

		/// <summary>
		/// Converts a tick difference to milliseconds with three decimals, right-aligned to six
		/// characters plus a trailing space. An end at or before the start gives 0. Example: 25000
		/// ticks at a frequency of 10,000,000 is 2.5 ms, giving " 2.500 ".
		/// </summary>
		private string TtoS( ulong uStart, ulong uEnd, ulong uFreq )
		{
			ulong			uSub;
			if( uEnd > uStart )
				uSub = uEnd - uStart;
			else
				uSub = 0;

			float			f = (float)uSub / (float)uFreq * 1000.0f;
			string			str = string.Format( "{0:F3}", f );
			for( ; str.Length < 6; str = " " + str )
			{ }
			return str + " ";
		}


		/// <summary>
		/// Adds a new flowchart and refreshes the buttons, since the item tools depend on a
		/// selected procedure.
		/// </summary>
		private void menuNewProc_Click(object sender, System.EventArgs e)
		{
			AddNewFlowChart( true );
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// Appends the flowchart to DS.m_alFlowCharts and the combo at the same position, then
		/// selects it. The selection handler points the editor at it before AddUntitledStart runs,
		/// so the start item goes into this new flowchart. Connections and text are then generated,
		/// the map gets the flowchart, and the document becomes dirty.
		/// </summary>
		private void AddNewFlowChart( bool bIsNew )
		{
			FlowChart   fc = new FlowChart();

			DS.m_alFlowCharts.Add( fc );
			m_tscbProcSel.Items.Add( fc.ProcName );
			m_tscbProcSel.SelectedIndex = DS.m_alFlowCharts.Count - 1;
			m_scFlowChart.AddUntitledStart( bIsNew );

			FlowChartDrawer.GenerateFCConnections( fc );
			ScrollableControl_Procedure.GenerateFCText( fc, fc.m_alText );
			m_ucProcedure.UpdateFlowChart();

			m_scMap.AddNewFlowChart( fc );

			DS.m_bDataDirty = true;
		}

		#region menu functions
		/// <summary>
		/// When Program.m_nProgType is Connected, a controller must be reachable before opening.
		/// Unsaved work is then offered for saving. Both .Go and .eGo files are listed, and a
		/// successful dialog remembers the folder.
		/// </summary>
		public void menuOpen_Click(object sender, System.EventArgs e)
		{
			if( ! TestConnectedVersion() )
				return;

			if( ! CheckDirtyAndSave() )
				return;

			OpenFileDialog	ofdlg = new OpenFileDialog();
			string			strFilter;
			strFilter = MT.LU( "OPEN_S2" );
			strFilter += "|*.Go;*.eGo";
			ofdlg.Filter = strFilter;
			ofdlg.Title = MT.LU( "OPEN_S1" );
			ofdlg.FilterIndex = 1;
			ofdlg.AddExtension = true;
			ofdlg.InitialDirectory = m_strSaveDataLocation;
			ofdlg.FileName = null;

			if( ofdlg.ShowDialog() != DialogResult.OK )
				return;

			GeneralOpen( ofdlg.FileName );
			m_strSaveDataLocation = Path.GetDirectoryName( ofdlg.FileName );
		}

		/// <summary>
		/// Shows a warning and returns false when Program.m_nProgType is Demo. Save, print, connect
		/// and download call this first.
		/// </summary>
		private bool CheckDisabledOnDemo()
		{
			if( Program.m_nProgType == Program.ProgType.Demo )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "APP_E2B" ), MT.LU( "APP_E2H" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return false;
			}
			return true;
		}

		public void menuSave_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDisabledOnDemo() )
				return;
			SaveDataFile( ShowDialogType.IfNeeded );
		}

		public void menuSaveAs_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDisabledOnDemo() )
				return;
			SaveDataFile( ShowDialogType.Always );
		}

		/// <summary>
		/// InvalidPrinterException is caught here, since showing page setup can raise it when no
		/// usable printer exists.
		/// </summary>
		private void menuPageSetup_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_setdlg.ShowDialog();
			}
			catch( InvalidPrinterException )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S3" ) );
			}

		}

		/// <summary>
		/// Builds the print instructions, then offers the print dialog for pages 1 to m_nEndPage.
		/// Selection and page ranges are disabled, so the whole job prints.
		/// </summary>
		private void menuPrintGraph_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDisabledOnDemo() )
				return;
			if( ! PrintFlowChartCommon( DialogPrintOptions.DialogueUse.FlowChart_Print ) )
				return;

			// prevent printing the selection; only if user chooses it will this be ok
			m_prndlg.AllowSelection = false;
			m_prndlg.AllowSomePages = false;
			m_prndlg.PrinterSettings.FromPage = 1;
			m_prndlg.PrinterSettings.ToPage = m_nEndPage;

			if( m_prndlg.ShowDialog() == DialogResult.OK )
			{
				switch( m_prndlg.PrinterSettings.PrintRange )
				{
					case PrintRange.Selection:
						// should never happen given AllowSelection = false above
						RTLHelp.RTLMessageBoxShow( "program bug" );
						break;
					case PrintRange.SomePages:
						m_nStartPage = m_prndlg.PrinterSettings.FromPage;
						m_nEndPage = m_prndlg.PrinterSettings.ToPage;
						break;
					case PrintRange.AllPages:
						break;
				}
				m_prndoc.DocumentName = this.Text;
				m_nPageNumber = m_nStartPage;
				m_prndoc.Print();
			}
		}

		/// <summary>
		/// Preview has no demo check of its own. DisablePrintIfInDemo turns off the preview
		/// window's print button instead.
		/// </summary>
		private void menuPrintPreviewGraph_Click(object sender, System.EventArgs e)
		{
			if( ! PrintFlowChartCommon( DialogPrintOptions.DialogueUse.FlowChart_PrintPreview ) )
				return;
			m_prndoc.DocumentName = this.Text;
			m_prndlg.AllowSelection = false;
			m_prndlg.AllowSomePages = false;
			m_nPageNumber = m_nStartPage;

			DisablePrintIfInDemo();

			m_predlg.ShowDialog();
		}

		/// <summary>
		/// Acts only when Program.m_nProgType is Demo. It reads the PrintPreviewDialog's non-public
		/// printToolStripButton field by reflection and disables that button. If any part of that
		/// throws, the catch block disables the first button of each ToolBar child instead.
		/// </summary>
		private void DisablePrintIfInDemo()
		{
			if( Program.m_nProgType != Program.ProgType.Demo )
				return;

			try
			{
				Type					ty = typeof( PrintPreviewDialog );
				System.Reflection.FieldInfo	fi = ty.GetField( "printToolStripButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
				ToolStripButton			tsb = (ToolStripButton)fi.GetValue( m_predlg );
				tsb.Enabled = false;
			}
			catch
			{
				// oh well nevermind.
				// Mono's dialog has no such field: the first button of its ToolBar prints.
				foreach( Control c in m_predlg.Controls )
					if( c is ToolBar )
						( (ToolBar)c ).Buttons[ 0 ].Enabled = false;
			}

		}

		/// <summary>
		/// Shows the print options, works out the printable area in millimetres and collects the
		/// flowcharts to print. It then fills m_alPrintInstructions and the page range for one of
		/// three layouts: all on one page, one fitted page each, or full-size tiles. Returns false
		/// when the dialog is cancelled, the printer is unusable or nothing is selected.
		/// </summary>
		private bool PrintFlowChartCommon( DialogPrintOptions.DialogueUse nDialogUse )
		{
			if( ! ShowPrintDialog( nDialogUse ) )
				return false;

			m_alPrintInstructions.Clear();
			RectangleF			rectf;
			try
			{
				// Bounds and Margins are in hundredths of an inch, and dividing by 3.937008
				// (hundredths of an inch per millimetre) below gives mm. For example, 850 becomes
				// 215.9 mm.
				rectf = m_setdlg.PageSettings.Bounds;
				Margins				mgs = m_setdlg.PageSettings.Margins;
				// set it to the printable area, according to margins
				rectf = new RectangleF( rectf.X + mgs.Left, rectf.Y + mgs.Right, rectf.Width - ( mgs.Left + mgs.Right ), rectf.Height - ( mgs.Top + mgs.Bottom ) );
			}
			catch( InvalidPrinterException )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S3" ) );
				return false;
			}

			// convert to mm (earlier versions used inches for print, mm for scree, now all use mm)
			rectf = new RectangleF( rectf.X / 3.937008f, rectf.Y / 3.937008f, rectf.Width / 3.937008f, rectf.Height / 3.937008f );

			// find the print selected flowcharts.
			ArrayList			alSelected = new ArrayList();
			// Current uses the flowchart at the combo index and yields none when nothing is
			// selected. Selected uses the list kept from the options dialog.
			switch( m_nFlowchartPrintType )
			{
				case DialogPrintOptions.PrintType.All:
					foreach( FlowChart fci in DS.m_alFlowCharts )
						alSelected.Add( fci );
					break;
				case DialogPrintOptions.PrintType.Current:
				{
					int			nIndex = m_tscbProcSel.SelectedIndex;
					if( nIndex >= 0 )
					{
						FlowChart	fci = (FlowChart)DS.m_alFlowCharts[ nIndex ];
						alSelected.Add( fci );
					}
				}
					break;
				case DialogPrintOptions.PrintType.Selected:
					foreach( FlowChart fci in m_alSelectedPrintFlowcharts )
						alSelected.Add( fci );
					break;
			}
			if( alSelected.Count == 0 )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S1" ) );
				return false;
			}

			// if all on one page
			if( m_nFlowchartPageType == DialogPrintOptions.PageType.AllOnOne )
			{
				// Flowcharts are laid side by side on one page: their widths add up and the height
				// is the tallest. Example: charts of 200 x 150 mm and 100 x 300 mm give 300 x 300
				// mm. On a letter page with 1-inch margins (165.1 x 228.6 mm) the scales are 0.550
				// and 0.762, so 0.550 is used.
				m_nStartPage = 1;
				m_nEndPage = 1;
				Size	sizeMaxFlowchart = new Size( 0, 0 );
				foreach( FlowChart fc in alSelected )
				{
					sizeMaxFlowchart.Width += fc.m_sizeMm.Width;
					sizeMaxFlowchart.Height = Math.Max( sizeMaxFlowchart.Height, fc.m_sizeMm.Height );
				}
				// work out the scaling
				float		fWScale = rectf.Width / sizeMaxFlowchart.Width;// in units = mm
				float		fHScale = rectf.Height / sizeMaxFlowchart.Height;
				// Taking the smaller scale keeps the strip inside both dimensions, and the cap at
				// 1 prints small charts at true size instead of enlarging them.
				float		fScale = Math.Min( fWScale, fHScale );
				if( fScale > 1.0f )
					fScale = 1.0f;
				PointF		ptfOffset = new PointF( 0, 0 );
				foreach( FlowChart fcDraw in alSelected )
				{
					// goes to the edges (To make top to bottom alignment easier)
					RectangleF	rectfClip = new RectangleF( 0, 0, fcDraw.m_sizeMm.Width, fcDraw.m_sizeMm.Height );
					// Each chart's offset is the previous chart's width, not a running total.
					// PrintPage applies the offsets one after another to the same Graphics, so the
					// translations add up. With widths 200, 100 and 50, the offsets 0, 200 and 100
					// place the charts at 0, 200 and 300 mm.
					m_alPrintInstructions.Add( new PrintInstructions( fcDraw, true, m_nEndPage, fScale, rectfClip, ptfOffset ) );
					ptfOffset.X = fcDraw.m_sizeMm.Width;
				}
			}
			// if separate page fit to page
			else if( m_nFlowchartPageType == DialogPrintOptions.PageType.SeperateFit )
			{
				// One page per chart, each scaled on its own to fit the printable area and never
				// enlarged. Pages are numbered 1, 2, 3 in chart order.
				m_nStartPage = 1;
				m_nEndPage = 0;
				foreach( FlowChart fc in alSelected )
				{
					// now print this one
					++m_nEndPage;
					Size		sizeMaxFlowchart = new Size( 0, 0 );
					// work out the scaling
					float		fWScale = rectf.Width / fc.m_sizeMm.Width;// in units = mm
					float		fHScale = rectf.Height / fc.m_sizeMm.Height;
					float		fScale = Math.Min( fWScale, fHScale );
					if( fScale > 1.0f )
						fScale = 1.0f;
					PointF		ptfOffset = new PointF( 0, 0 );
					// goes to the edges (To make top to bottom alignment easier)
					RectangleF	rectfClip = new RectangleF( 0, 0, fc.m_sizeMm.Width, fc.m_sizeMm.Height );
					m_alPrintInstructions.Add( new PrintInstructions( fc, true, m_nEndPage, fScale, rectfClip, ptfOffset ) );
				}
			}
			else
			{
				// Tiles each chart at scale 1. Columns step by the printable width and rows by its
				// height, and each tile is one page whose negative offset brings that tile to the
				// page origin. Example: a 300 x 200 mm chart on a 165.1 x 228.6 mm area gives x =
				// 0 and 165.1 with y = 0, so two pages.
				m_nStartPage = 1;
				m_nEndPage = 0;
				foreach( FlowChart fc in alSelected )
				{
					for( float y = 0; y < fc.m_sizeMm.Height; y += rectf.Height )
					{
						for( float x = 0; x < fc.m_sizeMm.Width; x += rectf.Width )
						{
							++m_nEndPage;

							float			fScale = 1;
							PointF			ptfOffset = new PointF( - x, - y );
							RectangleF		rectfClip = new RectangleF( x, y, rectf.Width, rectf.Height );
							m_alPrintInstructions.Add( new PrintInstructions( fc, true, m_nEndPage, fScale, rectfClip, ptfOffset ) );
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Same flow as menuPrintGraph_Click, but it prints each chosen flowchart's text listing.
		/// </summary>
		private void menuPrintText_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDisabledOnDemo() )
				return;
			if( ! PrintTextCommon( DialogPrintOptions.DialogueUse.Text_Print ) )
				return;

			// prevent printing the selection; only if user chooses it will this be ok
			m_prndlg.AllowSelection = false;
			m_prndlg.AllowSomePages = false;
			m_prndlg.PrinterSettings.FromPage = 1;
			m_prndlg.PrinterSettings.ToPage = m_nEndPage;

			if( m_prndlg.ShowDialog() == DialogResult.OK )
			{
				switch( m_prndlg.PrinterSettings.PrintRange )
				{
					case PrintRange.Selection:
						// should never happen given AllowSelection = false above
						RTLHelp.RTLMessageBoxShow( "program bug" );
						break;
					case PrintRange.SomePages:
						m_nStartPage = m_prndlg.PrinterSettings.FromPage;
						m_nEndPage = m_prndlg.PrinterSettings.ToPage;
						break;
					case PrintRange.AllPages:
						break;
				}
				m_prndoc.DocumentName = this.Text;
				m_nPageNumber = m_nStartPage;
				m_prndoc.Print();
			}
		}

		/// <summary>
		/// Unlike the flowchart preview, the preview call here is itself guarded against
		/// InvalidPrinterException.
		/// </summary>
		private void menuPrintPreviewText_Click(object sender, System.EventArgs e)
		{
			if( ! PrintTextCommon( DialogPrintOptions.DialogueUse.Text_PrintPreview ) )
				return;
			m_prndoc.DocumentName = this.Text;
			m_prndlg.AllowSelection = false;
			m_prndlg.AllowSomePages = false;
			m_nPageNumber = m_nStartPage;

			DisablePrintIfInDemo();

			try
			{
				m_predlg.ShowDialog();
			}
			catch( InvalidPrinterException )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S3" ) );
			}

		}

		/// <summary>
		/// Pages the text listing of each chosen flowchart. The area stays in hundredths of an
		/// inch, the printer's default unit in which the text branch of PrintPage draws, and each
		/// page holds a whole number of text rows.
		/// </summary>
		private bool PrintTextCommon( DialogPrintOptions.DialogueUse nDialogUse )
		{
			if( ! ShowPrintDialog( nDialogUse ) )
				return false;

			m_alPrintInstructions.Clear();
			// set the clipping region to the printer available area unless we open the page setup dialog
			RectangleF			rectf;
			try
			{
				rectf = m_setdlg.PageSettings.Bounds;
				Margins				mgs = m_setdlg.PageSettings.Margins;
				// set it to the printable area, according to margins
				rectf = new RectangleF( rectf.X + mgs.Left, rectf.Y + mgs.Right, rectf.Width - ( mgs.Left + mgs.Right ), rectf.Height - ( mgs.Top + mgs.Bottom ) );
			}
			catch( InvalidPrinterException )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S3" ) );
				return false;
			}

			// calculate the number of rows that can be shown on a page
			int						nRows = (int)( rectf.Height / DS.m_fontText.Height );
			// Example: a printable height of 900 and a text font height of 14 fit 64 rows. Each
			// page then covers 896 units, and the remaining 4 stay empty.
			int						nPageDivisor = DS.m_fontText.Height * nRows;// height consumed on a single page

			// find the print selected flowcharts.
			ArrayList				alSelected = new ArrayList();
			switch( m_nFlowchartPrintType )
			{
				case DialogPrintOptions.PrintType.All:
					foreach( FlowChart fci in DS.m_alFlowCharts )
						alSelected.Add( fci );
					break;
				case DialogPrintOptions.PrintType.Current:
				{
					int			nIndex = m_tscbProcSel.SelectedIndex;
					if( nIndex >= 0 )
					{
						FlowChart	fci = (FlowChart)DS.m_alFlowCharts[ nIndex ];
						alSelected.Add( fci );
					}
				}
					break;
				case DialogPrintOptions.PrintType.Selected:
					foreach( FlowChart fci in m_alSelectedPrintFlowcharts )
						alSelected.Add( fci );
					break;
			}
			if( alSelected.Count == 0 )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S1" ) );
				return false;
			}

			// assemble the PrintInstructions
			m_nStartPage = 1;
			m_nEndPage = 0;
			foreach( FlowChart fcDraw in alSelected )
			{
				int						nMaxY = fcDraw.m_alText.Count * DS.m_fontText.Height;
				// One page per nPageDivisor slice of the listing. Example: 130 lines at height 14
				// make 1820 units, sliced at 0, 896 and 1792, so three pages. x stays 0 because
				// text is never tiled sideways.
				for( float x = 0, y = 0; y < nMaxY; )
				{
					++m_nEndPage;

					float				fScale = 1;
					PointF				ptfOffset = new PointF( - x, - y );
					RectangleF			rectfClip = new RectangleF( x, y, rectf.Width, nPageDivisor );
					m_alPrintInstructions.Add( new PrintInstructions( fcDraw, false, m_nEndPage, fScale, rectfClip, ptfOffset ) );
					y += nPageDivisor;
				}
			}
			return true;
		}

		/// <summary>
		/// Fills the options dialog with the names of flowcharts that contain a start item, plus
		/// their current ticks, then reads back the scope, layout and ticks. The returned ticks are
		/// matched to flowcharts by position in DS.m_alFlowCharts. Choosing Selected with nothing
		/// ticked shows a message and falls back to Current.
		/// </summary>
		private bool ShowPrintDialog( DialogPrintOptions.DialogueUse nUse )
		{
			DialogPrintOptions			dlg = new DialogPrintOptions( nUse );
			// setup the list of procedures
			ArrayList					alProcNames = new ArrayList();
			ArrayList					alSelected = new ArrayList();
			foreach( FlowChart flowchart in DS.m_alFlowCharts )
			{
				FlowChartItemBase		ftiStart = null;
				foreach( FlowChartItemBase	fcib in flowchart.m_alFCI )
				{
					FlowChartItem_Start		ftiholder = fcib as FlowChartItem_Start;
					if( ftiholder != null )
					{
						ftiStart = ftiholder;
						break;
					}
				}
				if( ftiStart != null )
				{
					alProcNames.Add( flowchart.ProcName );
					if( m_alSelectedPrintFlowcharts.Contains( flowchart ) )
						alSelected.Add( true );
					else
						alSelected.Add( false );
				}
			}
			string[]					astrProcNames = (string[])alProcNames.ToArray( typeof( string ) );
			bool[]						abStates = (bool[])alSelected.ToArray( typeof( bool ) );
			dlg.SetSelectionOption( astrProcNames, abStates );

			// postup the parameters
			dlg.Print = m_nFlowchartPrintType;
			dlg.Page = m_nFlowchartPageType;

			// show the dialog
			if( dlg.ShowDialog() != DialogResult.OK )
				return false;

			// retrieve the parameters
			m_nFlowchartPrintType = dlg.Print;
			m_nFlowchartPageType = dlg.Page;
			dlg.GetSelectionOptions( out abStates );
			m_alSelectedPrintFlowcharts.Clear();
			if( abStates.Length > 0 )
			{
				int			n = 0;
				foreach( FlowChart flowchart in DS.m_alFlowCharts )
				{
					if( abStates[ n ] )
						m_alSelectedPrintFlowcharts.Add( flowchart );
					++n;
				}
			}
			if( m_nFlowchartPrintType == DialogPrintOptions.PrintType.Selected && m_alSelectedPrintFlowcharts.Count == 0 )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "PRINT_S2" ) );
				m_nFlowchartPrintType = DialogPrintOptions.PrintType.Current;
			}
			return true;
		}

		/// <summary>
		/// Draws page m_nPageNumber by running every instruction with that page number. It then
		/// moves the counter on or, after the last page, resets it, so a preview or print started
		/// again begins at m_nStartPage.
		/// </summary>
		private void m_prndoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			Graphics		grfx = e.Graphics;

			// set the clipping region to the printer available area unless we open the page setup dialog
			Rectangle		rectBorder;
			RectangleF	rectfVisibleClipBounds = grfx.VisibleClipBounds;
			// When the visible clip does not start left of 0, the margin rectangle is moved up and
			// left by half the difference between the page size and the visible size. Example: a
			// page width of 850 and a visible width of 800 move it left by 25.
			if( rectfVisibleClipBounds.X < 0 )
				rectBorder = e.MarginBounds;
			else
			{
				Rectangle		rectM = e.MarginBounds;
				rectBorder = new Rectangle( rectM.Left - ( e.PageBounds.Width - (int)grfx.VisibleClipBounds.Width ) / 2,
					e.MarginBounds.Top - ( e.PageBounds.Height - (int)grfx.VisibleClipBounds.Height ) / 2,
					e.MarginBounds.Width, e.MarginBounds.Height );
			}

			// convert to mm (earlier versions used inches for print, mm for scree, now all use mm)
			RectangleF			rectf = new RectangleF( rectBorder.X / 3.937008f, rectBorder.Y / 3.937008f, rectBorder.Width / 3.937008f, rectBorder.Height / 3.937008f );

			// find through all objects to see if the page is used
			// 1) if so find first page use and print from there to rectBorder and return
			// 2) else if HasMore pages is true set it to from and HasMorePages,
			// else set from and HasMorePages to false (resetting for the next time)
			bool			bFound = false;
			foreach( PrintInstructions pins in m_alPrintInstructions )
			{
				if( pins.m_nPageNumber == m_nPageNumber )
				{
					// Flowchart instructions draw in millimetres. The first one on a page sets the
					// unit, moves to the printable origin and applies the scale, and every one
					// then adds its own offset.
					if( pins.m_bFlowchart )
					{
						// only do this stuff once a page or it translates too far
						if( ! bFound )
						{
							bFound = true;
							grfx.PageUnit = GraphicsUnit.Millimeter;
							grfx.PageScale = 1f;
							grfx.ScaleTransform( 1f, 1f );
							grfx.TranslateTransform( rectf.X, rectf.Y );
							grfx.ScaleTransform( pins.m_fScale, pins.m_fScale );
						}
						// move the image so that it rolls / pans / magically appears on the next page
						grfx.TranslateTransform( pins.m_ptfOffset.X, pins.m_ptfOffset.Y );
						// clip so that it doesn't overlap other pages
						RectangleF			rectfClip = pins.m_rectfClip;
						// The clip is grown by 0.25 mm on each side, so lines lying on a tile edge
						// still print.
						rectfClip.Inflate( 0.25f, 0.25f );
						grfx.Clip = new Region( rectfClip );

						// The chart is drawn whole, with its grid; the clip limits what reaches
						// the page.
						RectangleF			rectf2 = new RectangleF( new PointF( 0, 0 ), pins.m_fci.m_sizeMm );
						FlowChartDrawer.Draw( pins.m_fci, grfx, rectf2, FlowChartDrawer.DrawOptions.GridAndSelect );
					}
					else
					{
						// only do this stuff once a page or it translates too far
						if( ! bFound )
						{
							bFound = true;
							// Text is drawn in the printer's default units from the margin
							// rectangle, with the clip grown by one unit on each side.
							grfx.TranslateTransform( rectBorder.X, rectBorder.Y );
							grfx.ScaleTransform( pins.m_fScale, pins.m_fScale );
						}
						// move the image so that it rolls / pans / magically appears on the next page
						grfx.TranslateTransform( pins.m_ptfOffset.X, pins.m_ptfOffset.Y );
						// clip so that it doesn't overlap other pages
						RectangleF			rectfClip = pins.m_rectfClip;
						rectfClip.Inflate( 1, 1 );
						grfx.Clip = new Region( rectfClip );

						ScrollableControl_Procedure.Draw( pins.m_fci, grfx, rectBorder );
					}
				}
			}

			// done and set for next time
			if( m_nPageNumber == m_nEndPage )
			{
				// Example: a three-page job starting at 1 draws pages 1, 2 and 3 on successive
				// calls. It asks for more pages after the first two and leaves the counter at 1.
				e.HasMorePages = false;
				m_nPageNumber = m_nStartPage;
			}
			else
			{
				e.HasMorePages = true;
				++m_nPageNumber;
			}
		}

		/// <summary>
		/// Lets the user choose another interface. Only on OK does it stop the timer, replace m_cf,
		/// reread the capabilities and rebuild the I/O buffers and calibration, in that order,
		/// because SetNewIOSize refuses to run with the timer live.
		/// </summary>
		private void menuSelInt_Click(object sender, System.EventArgs e)
		{
			DialogResult	result = m_ch.SelectInterface( ControlHandler.ShowDialogue.ShowAlways );
			if( result != DialogResult.OK )
				return;

			CoordinatingTimer_Stop();
			m_cf = m_ch.NewInterface();
			m_capIF = m_cf.GetCapabilities();
			SetNewIOSize();
			SetNewCalibrationUse();
			CoordinatingTimer_Start();
			SetToolbarAndMenuState();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		public void menuSetLanguage_Click( object sender, EventArgs e )
		{
			LanguageObjects.SetLanguage( LanguageObjects.Show.Always );
		}

		private void menuSelectAll_Click(object sender, System.EventArgs e)
		{
			m_scFlowChart.SelectAll();
		}

		/// <summary>
		/// Refreshes the toolbar and menu state because Paste's enabled state depends on the copy
		/// list just filled.
		/// </summary>
		private void menuCopy_Click(object sender, System.EventArgs e)
		{
			m_scFlowChart.CopySelected();
			SetToolbarAndMenuState();
		}

		private void menuPaste_Click(object sender, System.EventArgs e)
		{
			m_scFlowChart.PasteSelected();
		}

		/// <summary>
		/// Draws the current flowchart, with its grid, into an enhanced metafile in millimetre
		/// units and puts it on the clipboard. Nothing happens when no procedure is selected. The
		/// metafile takes its reference from the form's device context, which is released before
		/// drawing starts.
		/// </summary>
		private void menuCopyFC_Click(object sender, System.EventArgs e)
		{
			// create a metafile from the FlowChart
			int		nIndex = m_tscbProcSel.SelectedIndex;
			FlowChart		fci;

			if( nIndex >= 0 )
				fci = (FlowChart)DS.m_alFlowCharts[ nIndex ];
			else
				fci = null;
			if( fci == null )
				return;

			System.Drawing.Imaging.Metafile		mfi;

			Graphics		grfx = this.CreateGraphics();
			IntPtr			hdc = grfx.GetHdc();
			mfi = new Metafile( hdc, System.Drawing.Imaging.EmfType.EmfOnly );
			grfx.ReleaseHdc( hdc );
			grfx.Dispose();
			grfx = Graphics.FromImage( mfi );
			grfx.PageUnit = GraphicsUnit.Millimeter;
			grfx.PageScale = 1f;
			grfx.ScaleTransform( 1f, 1f );
			RectangleF		rectf = new RectangleF( new PointF( 0, 0 ), fci.m_sizeMm );
			FlowChartDrawer.Draw( fci, grfx, rectf, FlowChartDrawer.DrawOptions.GridAndSelect );
			grfx.Dispose();

			ClipboardMetafileHelper.PutEnhMetafileOnClipboard( Handle, mfi );
		}

		/// <summary>
		/// Copies the current flowchart's text listing, one line per entry. Example: a TextInfo
		/// with line number 3 and text "Wait 2" becomes "3 Wait 2" followed by CR LF.
		/// </summary>
		private void menuCopyText_Click(object sender, System.EventArgs e)
		{
			// create a text string from the FlowChart
			int		nIndex = m_tscbProcSel.SelectedIndex;
			FlowChart		fci;

			if( nIndex >= 0 )
				fci = (FlowChart)DS.m_alFlowCharts[ nIndex ];
			else
				fci = null;
			if( fci == null )
				return;

			string				str = "";
			foreach( FlowChart.TextInfo ti in fci.m_alText )
				str = str + string.Format( "{0} {1}", ti.m_nLineNumber, ti.m_str ) + "\r\n";

			Clipboard.SetDataObject( str );
		}

		/// <summary>
		/// The colour array positions are fixed: 0 start symbol, 1 procedure symbol, 2 normal, 3
		/// selected, 4 running, 5 lines. DoOptionsDialog reads them back in the same order.
		/// </summary>
		private void menuDisplayOptions_Click(object sender, System.EventArgs e)
		{
			DialogOptions		dlg = new DialogOptions();
			dlg.SmallToolbarIcons = m_bToolbarSmallIcons;
			dlg.ToolBarText = m_bToolbarDisplayText;
			dlg.FlowChartGrid = DS.m_bFlowChartGrid;

			Color[]			colors = new Color[ 6 ];
			colors[ 0 ] = DS.m_colSymbolStart;
			colors[ 1 ] = DS.m_colSymbolProcedure;
			colors[ 2 ] = DS.m_colSymbolNormal;
			colors[ 3 ] = DS.m_colSymbolSelected;
			colors[ 4 ] = DS.m_colSymbolRunning;
			colors[ 5 ] = DS.m_colLine;
			dlg.NewColors = colors;

			if( dlg.ShowDialog() == DialogResult.OK )
				DoOptionsDialog( dlg );
		}

		/// <summary>
		/// Applies and persists only what changed: toolbar icon size and text, the grid flag, and
		/// the six colours. The colours are all stored as ARGB integers when any one of them
		/// differs. The map and flowchart views are repainted when the grid or a colour changed.
		/// </summary>
		private void DoOptionsDialog( DialogOptions dlg )
		{
			bool		bRedrawFlowChartMap = false;
			bool		bRedrawFlowChart = false;

			// toolbar
			m_tsContainer.SuspendLayout();
			if( dlg.SmallToolbarIcons != m_bToolbarSmallIcons )
			{
				m_bToolbarSmallIcons = dlg.SmallToolbarIcons;
				AppDataStore.Set( "ToolBarSmallIcons", m_bToolbarSmallIcons.ToString() );
				ToolBar_ChangeIconSize();
			}
			if( dlg.ToolBarText != m_bToolbarDisplayText )
			{
				m_bToolbarDisplayText = dlg.ToolBarText;
				AppDataStore.Set( "ToolbarDisplayText", m_bToolbarDisplayText.ToString() );
				ToolBar_ChangeTextState();
			}
			m_tsContainer.ResumeLayout();

			// flowchart
			if( dlg.FlowChartGrid != DS.m_bFlowChartGrid )
			{
				DS.m_bFlowChartGrid = dlg.FlowChartGrid;
				m_scFlowChart.Invalidate( true );
				m_scMap.Invalidate( true );
				bRedrawFlowChartMap = true;
				bRedrawFlowChart = true;
			}

			// colors
			Color[]			colors = dlg.NewColors;
			if( colors[ 0 ] != DS.m_colSymbolStart ||
				colors[ 1 ] != DS.m_colSymbolProcedure ||
				colors[ 2 ] != DS.m_colSymbolNormal ||
				colors[ 3 ] != DS.m_colSymbolSelected ||
				colors[ 4 ] != DS.m_colSymbolRunning ||
				colors[ 5 ] != DS.m_colLine )
			{
				DS.m_colSymbolStart = colors[ 0 ];
				DS.m_colSymbolProcedure = colors[ 1 ];
				DS.m_colSymbolNormal = colors[ 2 ];
				DS.m_colSymbolSelected = colors[ 3 ];
				DS.m_colSymbolRunning = colors[ 4 ];
				DS.m_colLine = colors[ 5 ];
				AppDataStore.Set( "Colour_SymbolStart", DS.m_colSymbolStart.ToArgb().ToString() );
				AppDataStore.Set( "Colour_SymbolProcedure", DS.m_colSymbolProcedure.ToArgb().ToString() );
				AppDataStore.Set( "Colour_SymbolNormal", DS.m_colSymbolNormal.ToArgb().ToString() );
				AppDataStore.Set( "Colour_SymbolSelected", DS.m_colSymbolSelected.ToArgb().ToString() );
				AppDataStore.Set( "Colour_SymbolRunning", DS.m_colSymbolRunning.ToArgb().ToString() );
				AppDataStore.Set( "Colour_Line", DS.m_colLine.ToArgb().ToString() );
				bRedrawFlowChartMap = true;
				bRedrawFlowChart = true;
			}
			if( bRedrawFlowChartMap )
				m_scMap.Invalidate( true );
			if( bRedrawFlowChart )
				m_scFlowChart.Invalidate( true );
		}

		/// <summary>
		/// The flag is saved in the data file as LimitToDownload.
		/// </summary>
		private void menuSettingsLimitDownload_Click(object sender, System.EventArgs e)
		{
			DS.m_bLimitToDownload = ! DS.m_bLimitToDownload;
			SetToolbarAndMenuState();
		}

		private void menuUseBreakpoints_Click(object sender, System.EventArgs e)
		{
			m_bMenuUseBreakpoint = ! m_bMenuUseBreakpoint;
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// Only flips the flag. Debug_Click shows the check mark when the menu next opens.
		/// </summary>
		private void menuFollowFlowchart_Click(object sender, System.EventArgs e)
		{
			m_bFollowFlowCharts = ! m_bFollowFlowCharts;
		}

		/// <summary>
		/// Labels and calibration are refreshed only when SetCalibrations returns true.
		/// </summary>
		private void menuSettingsControllerCal_Click(object sender, System.EventArgs e)
		{
			if( m_cf.SetCalibrations() )
			{
				SetIOLabels();
				SetNewCalibrationUse();
			}
		}

		/// <summary>
		/// HelpType, compared case-insensitively, decides how HelpFile opens. For PDF and CHM, a
		/// rooted path loses its first character and is then combined with the start-up folder. WEB
		/// passes the value straight to Process.Start, and any other type shows a message. Example:
		/// "\help\go.pdf" becomes "help\go.pdf" under the start-up folder.
		/// </summary>
		private void menuShowHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				string		strHelpType = ApplicationConfigStrings.Get( "HelpType" );
				if( strHelpType == null )
					strHelpType = "";
				strHelpType = strHelpType.ToUpper();
				string		strFName = ApplicationConfigStrings.Get( "HelpFile" );

				switch( strHelpType )
				{
					case "PDF":
						if( Path.IsPathRooted( strFName ) )
							strFName = strFName.Substring( 1 );
						strFName = Path.Combine( Program.m_strAppStartupPath, strFName );

						if( ! File.Exists( strFName ) )
						{
							RTLHelp.RTLMessageBoxShow( MT.LU( "HELP_S1" ) );
							break;
						}
						// the next line throws an exception if there is no matching locally installed associated program to open the PDF
						System.Diagnostics.Process.Start( strFName );
						break;
					case "CHM":
						if( Path.IsPathRooted( strFName ) )
							strFName = strFName.Substring( 1 );
						strFName = Path.Combine( Program.m_strAppStartupPath, strFName );

						if( ! File.Exists( strFName ) )
						{
							RTLHelp.RTLMessageBoxShow( MT.LU( "HELP_S1" ) );
							break;
						}
						// the next line throws an exception if there is no matching locally installed associated program to open the chm
						Help.ShowHelp( this, strFName );
						break;
					case "WEB":
						// the next line will show a web page with the string filename
						System.Diagnostics.Process.Start( strFName );
						break;
					default:
						RTLHelp.RTLMessageBoxShow( MT.LU( "HELP_S2" ) );
						break;
				}
			}
			catch( System.ComponentModel.Win32Exception )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "HELP_S3" ) );
			}
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			DialogAbout dlg = new DialogAbout();
			dlg.ShowDialog();
		}

		#endregion menu functions

		/// <summary>
		/// These helpers only switch the editor's tool mode. The button check marks follow
		/// FlowChartState and FlowChartAddingItem on the next SetToolbarAndMenuState.
		/// </summary>
		private void FlowChartToSelection()
		{
			m_scFlowChart.SetSelectionMode();
		}

		private void FlowChartToAddStop()
		{
			m_scFlowChart.SetAddNewFlowChartItem( ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddStop );
		}

		private void FlowChartToAddProcess()
		{
			m_scFlowChart.SetAddNewFlowChartItem( ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddProcess );
		}

		private void FlowChartToAddOutput()
		{
			m_scFlowChart.SetAddNewFlowChartItem( ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddOutput );
		}

		private void FlowChartToAddDecision()
		{
			m_scFlowChart.SetAddNewFlowChartItem( ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddDecision );
		}

		private void FlowChartToAddText()
		{
			m_scFlowChart.SetAddNewFlowChartItem( ScrollableControl_EditFlowChart.FlowChartAddingItemType.AddText );
		}

		private void FlowChartToAddConnection()
		{
			m_scFlowChart.SetAddConnectionMode();
		}

		private void FlowChartDeleteSelected()
		{
			m_scFlowChart.DeleteSelected();
		}

		/// <summary>
		/// Removes the selected flowchart from the map, DS.m_alFlowCharts and the combo at the same
		/// index, keeping the three aligned, then selects the first one left. When none remain, it
		/// calls the change handler directly, so the editor and text view are pointed at null.
		/// </summary>
		private void m_ucFlowChart_FlowChartDeleteEntire(object sender, System.EventArgs e)
		{
			int					nIndex = m_tscbProcSel.SelectedIndex;
			FlowChart			fi = (FlowChart)DS.m_alFlowCharts[ nIndex ];
			m_scMap.RemoveFlowChart( fi );
			DS.m_alFlowCharts.RemoveAt( nIndex );
			m_tscbProcSel.Items.RemoveAt( nIndex );
			if( DS.m_alFlowCharts.Count > 0 )
				m_tscbProcSel.SelectedIndex = 0;
			else
			{
				m_tscbProcSel.SelectedIndex = -1;
				m_tscbProcSel_SelectedIndexChanged( this, new EventArgs() );
			}
		}

		/// <summary>
		/// Lists only the flowcharts that GetPointerToStart reports as procedures and reads the
		/// ticks back with the same filter, so the n-th tick matches the n-th listed flowchart.
		/// Turning on selected starts with nothing ticked shows an error and switches the option
		/// off.
		/// </summary>
		private void menuSettingsStart_Click(object sender, System.EventArgs e)
		{
			DialogStartSettings		dlg = new DialogStartSettings();
			// setup the list of procedures
			ArrayList				alProcNames = new ArrayList();
			ArrayList				alSelected = new ArrayList();
			foreach( FlowChart fc in DS.m_alFlowCharts )
			{
				bool				bIsProcedure;
				fc.GetPointerToStart( out bIsProcedure );
				if( bIsProcedure )
				{
					alProcNames.Add( fc.ProcName );
					if( m_alSelectedStarts.Contains( fc ) )
						alSelected.Add( true );
					else
						alSelected.Add( false );

				}
			}
			string[]				astrProcNames = (string[])alProcNames.ToArray( typeof( string ) );
			bool[]					abStates = (bool[])alSelected.ToArray( typeof( bool ) );
			dlg.SetParameters( m_bUseSelectedStarts, astrProcNames, abStates );

			// show the dialog
			if( dlg.ShowDialog() != DialogResult.OK )
				return;

			// retrieve the parameters
			bool					bNewUseSelectedBool;
			dlg.GetParameters( out bNewUseSelectedBool, out abStates );
			m_alSelectedStarts.Clear();
			if( abStates.Length > 0 )
			{
				int					n = 0;
				foreach( FlowChart fc in DS.m_alFlowCharts )
				{
					bool				bIsProcedure;
					fc.GetPointerToStart( out bIsProcedure );
					if( bIsProcedure )
					{
						if( abStates[ n ] )
							m_alSelectedStarts.Add( fc );
						++n;
					}
				}
			}
			m_bUseSelectedStarts = bNewUseSelectedBool;
			if( m_bUseSelectedStarts && m_alSelectedStarts.Count == 0 )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "STARTSET_E1B" ), MT.LU( "STARTSET_E1H" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
				m_bUseSelectedStarts = false;
			}
		}

		/// <summary>
		/// After confirmation, clears the breakpoint on every item of every flowchart and repaints
		/// the three views that draw breakpoints.
		/// </summary>
		private void menuSettingsClearBreakPoints_Click(object sender, System.EventArgs e)
		{
			DialogResult		result = RTLHelp.RTLMessageBoxShow( MT.LU( "CLEARBR_E1B" ), MT.LU( "CLEARBR_E1H" ), MessageBoxButtons.YesNo, MessageBoxIcon.Question );
			if( result != DialogResult.Yes )
				return;
			foreach( FlowChart flowchart in DS.m_alFlowCharts )
				foreach( FlowChartItemBase fc in flowchart.m_alFCI )
					fc.BreakPointSet = false;
			m_ucProcedure.Invalidate( true );
			m_scMap.Invalidate( true );
			m_scFlowChart.Invalidate( true );
		}

		/// <summary>
		/// Returns true when the document may be discarded or replaced. Demo mode never asks. No
		/// drops the changes and forgets the file name, Cancel returns false, and any other answer
		/// saves, returning false if the save dialog is cancelled.
		/// </summary>
		public bool CheckDirtyAndSave()
		{
			if( Program.m_nProgType == Program.ProgType.Demo )
				return true;

			if( !DS.m_bDataDirty )
				return true;

			DialogResult		res;
			res = RTLHelp.RTLMessageBoxShow( MT.LU( "DIRTY_E1B" ), MT.LU( "DIRTY_E1H" ), MessageBoxButtons.YesNoCancel );
			switch( res )
			{
				case DialogResult.No:
					DS.m_bDataDirty = false;
					m_strOpenFileName = null;
					return true;
				case DialogResult.Cancel:
					return false;
				default:
					return SaveDataFile( ShowDialogType.IfNeeded );
			}
		}

		/// <summary>
		/// Clears the current document first, so even a failed open leaves none of the old
		/// document. Only .go and .ego extensions, in any case, are read; other extensions return
		/// false without a message. Any exception while reading shows a message and starts a new
		/// document.
		/// </summary>
		private bool GeneralOpen( string strFileName )
		{
			ClearAllData();
			DS.m_bDataDirty = false;
			try
			{
				string		strExt = System.IO.Path.GetExtension( strFileName );
				if( string.Compare( strExt, ".go", true ) == 0 || string.Compare( strExt, ".ego", true ) == 0 )
				{
					GoOpen( strFileName );
					SetToolbarAndMenuState();
				}
				else
				{
					return false;
				}
				return true;
			}
			catch
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "OPEN_S3" ) );
				DoNew();
				return false;
			}
		}

		/// <summary>
		/// Reads the file record by record. Common settings take effect at once. StartFlowChart
		/// creates a FlowChart, FC_Size and FCI_ records fill it, and EndFlowChart resolves its
		/// links and adds it to DS.m_alFlowCharts, the map and the combo together. Floats are
		/// parsed in invariant culture, matching SaveCommon.
		/// </summary>
		private void GoOpen( string strFileName )
		{
			string				str;
			FlowChart fc = null;
			int					nCurrentProjectIndex = -1;

			using( CommaFileReader csvReader = new CommaFileReader( CommaFileReader.FileType.GroupedFileWithEnd, strFileName ) )
			{
				while( csvReader.Peek() >= 0 )
				{
					string			strType;
					string[]		astr;
					csvReader.ReadStringParameters( out strType, out astr, out str );
					// Records for which the reader returns no type are skipped.
					if( strType == null )
					{
						continue;
					}
					if( string.Compare( strType, "LimitToDownload", true ) == 0 )
					{
						// "0" turns the option off and any other value turns it on; FlowChartGrid
						// below follows the same rule.
						if( astr[ 0 ] == "0" )
							DS.m_bLimitToDownload = false;
						else
							DS.m_bLimitToDownload = true;
					}
					else if( string.Compare( strType, "FlowChartGrid", true ) == 0 )
					{
						if( astr[ 0 ] == "0" )
							DS.m_bFlowChartGrid = false;
						else
							DS.m_bFlowChartGrid = true;

					}
					else if( string.Compare( strType, "FlowChartScale", true ) == 0 )
					{
						m_scFlowChart.FCScale = float.Parse( astr[ 0 ], System.Globalization.CultureInfo.InvariantCulture );
					}
					else if( string.Compare( strType, "MapScale", true ) == 0 )
					{
						m_scMap.FCScale = float.Parse( astr[ 0 ], System.Globalization.CultureInfo.InvariantCulture );
					}
					else if( string.Compare( strType, "TextPitch", true ) == 0 )
					{
						m_ucProcedure.FontPitch = float.Parse( astr[ 0 ], System.Globalization.CultureInfo.InvariantCulture );
					}
					else if( string.Compare( strType, "GridSize", true ) == 0 )
					{
						// One number gives a square grid; SaveCommon writes only the width.
						int			n = int.Parse( astr[ 0 ] );
						DS.m_sizeGrid = new Size( n, n );
					}
					else if( string.Compare( strType, "StartNumber", true ) == 0 )
					{
						DS.m_nStartNumber = int.Parse( astr[ 0 ] );
					}
					else if( string.Compare( strType, "CurrentFlowChart", true ) == 0 )
					{
						nCurrentProjectIndex = int.Parse( astr[ 0 ] );
					}
					else if( string.Compare( strType, "StartFlowChart", true ) == 0 )
					{
						// FC_Size and FCI_ records write into the flowchart created here, so they
						// must come after StartFlowChart in the file.
						fc = new FlowChart();
					}
					else if( string.Compare( strType, "FC_Size", true ) == 0 )
					{
						int			dx = int.Parse( astr[ 0 ] );
						int			dy = int.Parse( astr[ 1 ] );
						fc.m_sizeMm = new Size( dx, dy );
					}
					else if( string.Compare( strType, "FCI_Decision", true ) == 0 )
					{
						// Each item is built at (-1, -1), and SetLoadString then fills in its data
						// from the record's fields.
						FlowChartItem_Decision		fi = new FlowChartItem_Decision( new Point( -1, -1 ) );
						fi.SetLoadString( astr );
						fc.m_alFCI.Add( fi );
					}
					else if( string.Compare( strType, "FCI_Output", true ) == 0 )
					{
						FlowChartItem_Output		fi = new FlowChartItem_Output( new Point( -1, -1 ) );
						fi.SetLoadString( astr );
						fc.m_alFCI.Add( fi );
					}
					else if( string.Compare( strType, "FCI_Process", true ) == 0 )
					{
						FlowChartItem_Process		fi = new FlowChartItem_Process( new Point( -1, -1 ) );
						fi.SetLoadString( astr );
						fc.m_alFCI.Add( fi );
					}
					else if( string.Compare( strType, "FCI_Start", true ) == 0 )
					{
						FlowChartItem_Start		fi = new FlowChartItem_Start( new Point( -1, -1 ) );
						fi.SetLoadString( astr );
						fc.m_alFCI.Add( fi );
					}
					else if( string.Compare( strType, "FCI_Stop", true ) == 0 )
					{
						FlowChartItem_Stop		fi = new FlowChartItem_Stop( new Point( -1, -1 ) );
						fi.SetLoadString( astr );
						fc.m_alFCI.Add( fi );
					}
					else if( string.Compare( strType, "FCI_Text", true ) == 0 )
					{
						FlowChartItem_Text		fi = new FlowChartItem_Text( new Point( -1, -1 ) );
						fi.SetLoadString( astr );
						fc.m_alFCI.Add( fi );
					}
					else if( string.Compare( strType, "EndFlowChart", true ) == 0 )
					{
						// Links are fixed up only once every item of the flowchart has been read,
						// with the whole flowchart passed in.
						foreach( FlowChartItemBase fci in fc.m_alFCI )
							fci.FixupLinks( fc );
						FlowChartDrawer.GenerateFCConnections( fc );
						ScrollableControl_Procedure.GenerateFCText( fc, fc.m_alText );
						DS.m_alFlowCharts.Add( fc );
						m_scMap.AddNewFlowChart( fc );
						m_tscbProcSel.Items.Add( fc.ProcName );
					}
					else  if( string.Compare( strType, "Ace", true ) == 0 )
					{
						if( m_bAceConnected )
							menuAceDisconnect_Click( this, new EventArgs() );
						// "[LocalAceDirectory]" in the stored name is replaced by the start-up Ace
						// folder. A missing file is skipped without a message, after any connected
						// Ace has already been disconnected.
						string		strFName = FileNamePortable.TranslateToRealNameSupplied( astr[ 0 ], "[LocalAceDirectory]", m_strOriginalAceLocation );
						if( File.Exists( strFName ) )
							Ace_GeneralOpen( strFName );
					}
				}
			}
			// all finished, wrap-it-up
			m_tscbProcSel.SelectedIndex = nCurrentProjectIndex;

			// The saved CurrentFlowChart index, or -1 when the file has none, is selected before
			// PostOpen. The file name and title are set only after the whole file has been read.
			m_scMap.PostOpen();
			m_strOpenFileName = strFileName;
			SetFormTitle();
		}

		/// <summary>
		/// Saves to m_strOpenFileName. It asks for a name first when Always is requested or no name
		/// exists, and cancelling returns false with the document still dirty. The chosen name and
		/// folder are remembered before writing.
		/// </summary>
		private bool SaveDataFile( ShowDialogType nShowDialogue )
		{
			if( nShowDialogue == ShowDialogType.Always || m_strOpenFileName == null )
			{
				SaveFileDialog		sfdlg = new SaveFileDialog();
				string				strFilter;
				strFilter = MT.LU( "SAVE_S2" );
				strFilter += "|*.Go";
				sfdlg.Filter = strFilter;
				sfdlg.Title = MT.LU( "SAVE_S1" );
				sfdlg.FilterIndex = 1;
				sfdlg.AddExtension = true;
				if( m_strOpenFileName == null )
				{
					sfdlg.InitialDirectory = m_strSaveDataLocation;
					sfdlg.FileName = null;
				}
				else
					sfdlg.FileName = m_strOpenFileName;

				if( sfdlg.ShowDialog() != DialogResult.OK )
					return false;

				m_strOpenFileName = sfdlg.FileName;
				SetFormTitle();
				m_strSaveDataLocation = Path.GetDirectoryName( sfdlg.FileName );
			}
			SaveCommon( m_strOpenFileName );
			DS.m_bDataDirty = false;
			return true;
		}

		/// <summary>
		/// Writes the file that GoOpen reads. First comes a Common section of key=value settings.
		/// Then come the current flowchart index and each flowchart between StartFlowChart and
		/// EndFlowChart, with its size and one line per item. Last comes the Ace file name when an
		/// Ace is connected. The file is written as UTF-16.
		/// </summary>
		private void SaveCommon( string strFilename )
		{
			using( StreamWriter swriter = new StreamWriter( strFilename, false, Encoding.Unicode ) )
			{
				swriter.WriteLine( "[Common]" );
				string			strDo;
				if( DS.m_bLimitToDownload )
					strDo = "1";
				else
					strDo = "0";
				swriter.WriteLine( "LimitToDownload=" + strDo );

				if( DS.m_bFlowChartGrid )
					strDo = "1";
				else
					strDo = "0";
				swriter.WriteLine( "FlowChartGrid=" + strDo );

				swriter.WriteLine( "FlowChartScale=" + this.m_scFlowChart.FCScale.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
				swriter.WriteLine( "MapScale=" + this.m_scMap.FCScale.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
				swriter.WriteLine( "TextPitch=" + this.m_ucProcedure.FontPitch.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
				swriter.WriteLine( "GridSize=" + DS.m_sizeGrid.Width.ToString() );
				swriter.WriteLine( "StartNumber=" + DS.m_nStartNumber.ToString() );

				swriter.WriteLine( "[FlowCharts]" );
				// With nothing selected this writes -1, which GoOpen restores as no selection.
				swriter.WriteLine( string.Format( "CurrentFlowChart={0}", m_tscbProcSel.SelectedIndex ) );
				foreach( FlowChart fc in DS.m_alFlowCharts )
				{
					// The value 1 after StartFlowChart and EndFlowChart carries no data; GoOpen
					// looks only at the record type.
					swriter.WriteLine( "StartFlowChart=1" );
					swriter.WriteLine( string.Format( "FC_Size={0},{1}", fc.m_sizeMm.Width, fc.m_sizeMm.Height ) );

					foreach( FlowChartItemBase fci in fc.m_alFCI )
					{
						fci.GetSaveString( out strDo, fc );
						swriter.WriteLine( strDo );
					}
					swriter.WriteLine( "EndFlowChart=1" );
				}

				swriter.WriteLine( "[Ace]" );
				if( m_bAceConnected )
				{
					string			strAceName;
					// TranslateToPortableNameSupplied gets the start-up Ace folder and the
					// "[LocalAceDirectory]" token, the reverse of the call GoOpen makes.
					strAceName = FileNamePortable.TranslateToPortableNameSupplied( m_formFlash.FileName, m_strOriginalAceLocation, "[LocalAceDirectory]" );
					swriter.WriteLine( "Ace=" + strAceName );
				}
			}
		}

		/// <summary>
		/// Enters learn mode. It reuses the selected flowchart when that is a procedure holding
		/// only one item, and otherwise adds a new flowchart. It then records the current outputs
		/// and motor powers as the baseline that LearnModeUpdate compares against.
		/// </summary>
		private void menuLearnStart_Click(object sender, System.EventArgs e)
		{
			m_nProgState = ProgState.Learn;
			SetToolbarAndMenuState();
			// if there is only one unsaved data flowchart; use it instead of asking for a new one
			bool		bAddNew = true;
			int nIndex = m_tscbProcSel.SelectedIndex;
			if( nIndex >= 0 )
			{
				FlowChart fc = (FlowChart)DS.m_alFlowCharts[ nIndex ];
				bool bIsProcedure;
				fc.GetPointerToStart( out bIsProcedure );
				if( bIsProcedure && fc.m_alFCI.Count == 1 )
					bAddNew = false;
			}
			if( bAddNew )
				AddNewFlowChart( false );
			m_scFlowChart.LearnStart();

			// set a learning base point to determine changes relative to that.
			m_abLearnOPCopy = new bool[ DS.m_ioMaster.abOut.Length ];
			// Element copies, so later ticks can compare DS.m_ioMaster against the values at the
			// moment learning began.
			for( int n = 0; n < m_abLearnOPCopy.Length; n++ )
				m_abLearnOPCopy[ n ] = DS.m_ioMaster.abOut[ n ];
			m_anLearnMotorPower = new short[ DS.m_ioMaster.anMotor.Length ];
			for( int n = 0; n < m_anLearnMotorPower.Length; n++ )
				m_anLearnMotorPower[ n ] = DS.m_ioMaster.anMotor[ n ];
		}



		/// <summary>
		/// The state returns to Stopped only after the editor has ended learning.
		/// </summary>
		private void menuLearnStop_Click(object sender, System.EventArgs e)
		{
			m_scFlowChart.LearnStop();
			m_nProgState = ProgState.Stopped;
			SetToolbarAndMenuState();
		}

		private bool[]			m_abLearnOPCopy;				// baseline for finding out what changed in learn mode
		private short[]			m_anLearnMotorPower;

		/// <summary>
		/// Posted after a tick that changed outputs or motors. Each output or motor that differs
		/// from the baseline is added to the flowchart and the baseline is updated, so each change
		/// is recorded once. Example: output 3 going from false to true calls LearnAddOutput(3,
		/// true).
		/// </summary>
		private void LearnModeUpdate()
		{
			for( int n = 0; n < m_abLearnOPCopy.Length; n++ )
			{
				if( m_abLearnOPCopy[ n ] != DS.m_ioMaster.abOut[ n ] )
				{
					m_abLearnOPCopy[ n ] = DS.m_ioMaster.abOut[ n ];
					m_scFlowChart.LearnAddOutput( n, m_abLearnOPCopy[ n ] );
				}
			}
			for( int n = 0; n < m_anLearnMotorPower.Length; n++ )
			{
				if( m_anLearnMotorPower[ n ] != DS.m_ioMaster.anMotor[ n ] )
				{
					m_anLearnMotorPower[ n ] = DS.m_ioMaster.anMotor[ n ];
					m_scFlowChart.LearnAddMotor( n, m_anLearnMotorPower[ n ] );
				}
			}
		}

		/// <summary>
		/// Chooses an Ace file. Demo always ends up with DemoAce.swf, substituted in
		/// Ace_GeneralOpen. An AceDevelopment config entry gives a fixed file, taken relative to
		/// the start-up folder unless rooted. Otherwise a file dialog opens in the last Ace folder.
		/// </summary>
		private void menuAceConnect_Click(object sender, System.EventArgs e)
		{
			if( ! TestConnectedVersion() )
				return;

			string			strFilename;
			if( Program.m_nProgType == Program.ProgType.Demo )
			{
				strFilename = "";
			}
			else
			{
				string			strDevelopmentFile = ApplicationConfigStrings.Get( "AceDevelopment" );
				if( string.IsNullOrEmpty( strDevelopmentFile ) )
				{
					OpenFileDialog		ofdlg = new OpenFileDialog();
					string				strFilter;
					strFilter = MT.LU( "CONACE_S2" );
					strFilter += "|*.swf";
					ofdlg.Filter = strFilter;
					ofdlg.Title = MT.LU( "CONACE_S1" );
					ofdlg.FilterIndex = 1;
					ofdlg.AddExtension = true;
					ofdlg.InitialDirectory = m_strSaveAceLocation;
					ofdlg.FileName = null;
					if( ofdlg.ShowDialog() != DialogResult.OK )
						return;
					strFilename = ofdlg.FileName;
					m_strSaveAceLocation = Path.GetDirectoryName( ofdlg.FileName );
				}
				else
				{
					if( Path.IsPathRooted( strDevelopmentFile ) )
						strFilename = strDevelopmentFile;
					else
						strFilename = Path.Combine( Program.m_strAppStartupPath, strDevelopmentFile );

					if( !File.Exists( strFilename ) )
					{
						RTLHelp.RTLMessageBoxShow( MT.LU( "CONACE_E1B" ) + "\n" + strFilename, MT.LU( "CONACE_E1H" ) );
						return;
					}
				}
			}
			Ace_GeneralOpen( strFilename );
		}

		/// <summary>
		/// The timer stops before loading. m_formFlash_PropertiesRead restarts it on each of its
		/// paths, after the I/O buffers have been resized for the new Ace.
		/// </summary>
		private void Ace_GeneralOpen( string strFilename )
		{
			CoordinatingTimer_Stop();

			if( Program.m_nProgType == Program.ProgType.Demo )
				strFilename = Path.Combine( m_strOriginalAceLocation, "DemoAce.swf" );

			m_formFlash.LoadAce( strFilename );
		}


		/// <summary>
		/// When bP12 is false, the Ace is unloaded and hidden with an error. An Ace that cannot
		/// coexist with a connected interface is refused too. Otherwise it becomes connected, the
		/// I/O buffers and calibration are rebuilt to cover both the Ace and the interface, and its
		/// window is shown.
		/// </summary>
		private void m_formFlash_PropertiesRead(object sender, EventArgsGeneralUse eG)
		{
			if( ! eG.bP12 )
			{
				m_formFlash.UnLoadAce();
				m_formFlash.Hide();
				RTLHelp.RTLMessageBoxShow( MT.LU( "CONACE_E3B" ), MT.LU( "CONACE_E3H" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
				CoordinatingTimer_Start();
				return;
			}

			if( DS.m_bInterfaceConnected && ! m_formFlash.AceCoExist )
			{
				m_formFlash.UnLoadAce();
				RTLHelp.RTLMessageBoxShow( MT.LU( "CONACE_E2B" ), MT.LU( "CONACE_E2H" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
				CoordinatingTimer_Start();
				return;
			}

			m_bAceConnected = true;

			SetNewIOSize();
			SetNewCalibrationUse();

			// An Ace that cannot coexist switches the I/O panel's sensors to read-only, and
			// menuAceDisconnect_Click switches them back.
			if( ! m_formFlash.AceCoExist )
				m_ucIO.SetSensorsReadOnly_ForCrapAceProgrammers( true );

			m_formFlash.Show( this );

			CoordinatingTimer_Start();
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// Passes activation between the two windows as the mouse moves. Entering the Ace window
		/// activates it if this form is active. Leaving it reactivates this form when the cursor is
		/// over this form and the Ace window is active.
		/// </summary>
		private void m_formFlash_MouseInOutChange(object sender, EventArgsGeneralUse e)
		{
			if( ! m_bAceConnected )
				return;
			if( e.bP12 )
			{
				// change to flash dlg
				if( Form.ActiveForm == this )
					m_formFlash.Activate();
			}
			else
			{
				if( this.DesktopBounds.Contains( Control.MousePosition ) &&
					Form.ActiveForm == m_formFlash )
				{
					Activate();
				}
			}
		}

		private delegate void RequestNewAce( string str );

		/// <summary>
		/// Posted, so the Ace is unloaded after its own event handler returns rather than from
		/// inside it.
		/// </summary>
		private void m_formFlash_RequestNewAce(object sender, EventArgsGeneralUse e)
		{
			RequestNewAce		d = new RequestNewAce( m_timerRequestAce_Tick );
			this.BeginInvoke( d, new object[] { e.strP11 } );
		}

		/// <summary>
		/// Always disconnects the current Ace first, and an empty name leaves none loaded. A
		/// relative name is taken from the last Ace folder used.
		/// </summary>
		private void m_timerRequestAce_Tick( string strRequestedAce )
		{
			menuAceDisconnect_Click( this, new EventArgs() );
			if( string.IsNullOrEmpty( strRequestedAce ) )
				return;

			string		strFile;
			if( Path.IsPathRooted( strRequestedAce ) )
				strFile = strRequestedAce;
			else
			{
				// make it relative to the Ace data directory
				strFile = Path.Combine( m_strSaveAceLocation, strRequestedAce );
			}

			if( ! File.Exists( strFile ) )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "CONACE_E4B" ) + "\n" + strFile, MT.LU( "CONACE_E4H" ) );
				return;
			}
			Ace_GeneralOpen( strFile );
		}


		/// <summary>
		/// AceCoExist is read before unloading and used afterwards, to decide whether the sensors
		/// must be made writable again. The timer is stopped while the I/O buffers are resized,
		/// which now follow the interface alone.
		/// </summary>
		private void menuAceDisconnect_Click(object sender, System.EventArgs e)
		{
			CoordinatingTimer_Stop();

			bool			bValidCoex = m_formFlash.AceCoExist;

			m_bAceConnected = false;
			m_formFlash.UnLoadAce();
			m_formFlash.Hide();
			SetNewIOSize();
			SetNewCalibrationUse();

			if( ! bValidCoex )
				m_ucIO.SetSensorsReadOnly_ForCrapAceProgrammers( false );

			CoordinatingTimer_Start();
			SetToolbarAndMenuState();
		}

		private void menuAceShow_Click(object sender, System.EventArgs e)
		{
			m_formFlash.Visible = true;
			SetToolbarAndMenuState();
		}

		private void menuAceHide_Click(object sender, System.EventArgs e)
		{
			m_formFlash.Visible = false;
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// The file name is taken before the disconnect, since the disconnect unloads the Ace.
		/// </summary>
		private void menuAceReload_Click(object sender, System.EventArgs e)
		{
			string			strAceFile;
			strAceFile = m_formFlash.FileName;
			menuAceDisconnect_Click( sender, e );
			Ace_GeneralOpen( strAceFile );
		}

		/// <summary>
		/// Commands from the Ace window, compared case-insensitively: Start, Stop, Learn and
		/// LearnOff run the matching menu actions, and anything else is ignored.
		/// </summary>
		private void m_formFlash_EscapeCommand(object sender, EventArgsGeneralUse e)
		{
			string			strCommand = e.strP11;
			if( string.Compare( strCommand, "Start", true ) == 0 )
				menuStart_Click( sender, e );
			else if( string.Compare( strCommand, "Stop", true ) == 0 )
				menuStop_Click( sender, e );
			else if( string.Compare( strCommand, "Learn", true ) == 0 )
				menuLearnStart_Click( sender, e );
			else if( string.Compare( strCommand, "LearnOff", true ) == 0 )
				menuLearnStop_Click( sender, e );
		}

		/// <summary>
		/// Connects the interface. It is refused in Demo, when the interface cannot connect, or
		/// when a loaded Ace cannot coexist. Open failures loop on a dialog: Retry tries again, Yes
		/// chooses another interface and tries again, and any other answer gives up. Once
		/// connected, the input and sensor panels become read-only and outputs and motors are
		/// zeroed on the hardware.
		/// </summary>
		private void menuIFConnect_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDisabledOnDemo() )
				return;

			if( ! m_capIF.bCanConnect )
				return;

			if( m_bAceConnected )
			{
				if( ! m_formFlash.AceCoExist )
				{
					RTLHelp.RTLMessageBoxShow( MT.LU( "CONIF_E1B" ), MT.LU( "CONIF_E1H" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
					return;
				}
			}


			string str;
			DialogResult		result;
			DialogConnectError	dlg = new DialogConnectError( MT.LU( "CONIF_E2B" ), MT.LU( "CONIF_E2H" ), DialogConnectError.MiddleButtonText.Cancel );

			while( true )
			{
				while( ! m_cf.Open() )
				{
					result = dlg.ShowDialog();
					if( result == DialogResult.Retry )
						continue;
					else if( result == DialogResult.Yes )
					{
						menuSelInt_Click( this, new EventArgs() );
						continue;
					}
					return;
				}

				// now check that it is correct, unless already displayed, or is correct
				if( ! m_bIncorrectControllerAlreadyDisplayed )
				{
					// Example: if the capabilities expect one controller type and GetActualID
					// reports another, the user sees both names. No closes the interface; Yes
					// carries on and suppresses the question from then on.
					ControlBase.ControlType		nControllerID;
					nControllerID = m_cf.GetActualID();
					if( nControllerID != m_capIF.nCorrectID )
					{
						str = string.Concat( new string[] { string.Format( MT.LU( "CONIF_E3B1" ), TurnControllerIDToString( m_capIF.nCorrectID ) ),
							"\n", string.Format( MT.LU( "CONIF_E3B2" ), TurnControllerIDToString( nControllerID ) ), "\n", MT.LU( "CONIF_E3B3" ) } );
						result = RTLHelp.RTLMessageBoxShow( str, MT.LU( "CONIF_E3H" ), MessageBoxButtons.YesNo, MessageBoxIcon.Error );
						if( result == DialogResult.No )
						{
							m_cf.Close();
							return;
						}
						m_bIncorrectControllerAlreadyDisplayed = true;
					}
				}
				break;
			}

			m_ucIO.SetInputsAndSensorsReadOnly( true );
			if( m_bAceConnected )
				m_formFlash.SetInputsAndSensorsReadOnly( true );

			// Besides the zeros written now, the flag makes the next tick clear DS.m_ioMaster
			// again and mark it changed, so the panels show zero too.
			DS.m_bZeroOutputsAndMotors = true;
			for( int n = 0; n < DS.m_ioMaster.abOut.Length; n++ )
				DS.m_ioMaster.abOut[ n ] = false;
			m_cf.SetOutputs( DS.m_ioMaster.abOut, ControlBase.CommandAction.WriteAlways );
			for( int n = 0; n < DS.m_ioMaster.anMotor.Length; n++ )
				DS.m_ioMaster.anMotor[ n ] = 0;
			m_cf.SetMotors( DS.m_ioMaster.anMotor, ControlBase.CommandAction.WriteAlways );

			DS.m_bCommsError = false;

			DS.m_bInterfaceConnected = true;
			SetToolbarAndMenuState();

			m_timerCommsMonitor.Enabled = true;
		}

		/// <summary>
		/// Any ID not listed gets the default text.
		/// </summary>
		private string TurnControllerIDToString( ControlBase.ControlType ct )
		{
			switch( ct )
			{
				case ControlBase.ControlType.NoInterface:
					return MT.LU( "CONIF_E3_SI" );
				case ControlBase.ControlType.Contact:
					return MT.LU( "CONIF_E3_CC" );
				case ControlBase.ControlType.Solo18:
					return MT.LU( "CONIF_E3_S18" );
				case ControlBase.ControlType.Solo28:
					return MT.LU( "CONIF_E3_S28" );
				case ControlBase.ControlType.FlowGo:
					return MT.LU( "CONIF_E3_FG" );
				case ControlBase.ControlType.ContactPlus:
					return MT.LU( "CONIF_E3_CCP" );
				default:
					return MT.LU( "CONIF_E3_UN" );
			}
		}

		/// <summary>
		/// The monitor is disabled and the connected flag cleared first, so neither the monitor nor
		/// the next tick starts comms. Zeros are then written unconditionally, using arrays sized
		/// from m_capIF, before the interface is closed.
		/// </summary>
		private void menuIFDisconnect_Click(object sender, System.EventArgs e)
		{
			m_timerCommsMonitor.Enabled = false;

			DS.m_bInterfaceConnected = false;
			SetToolbarAndMenuState();

			Thread.Sleep( 100 );// wait for a complete set of comms to finish

			bool[]				abFalse = new bool[ m_capIF.nNumOutputs ];
			short[]				anZero = new short[ m_capIF.nNumMotors ];
			for( int n = 0; n < abFalse.Length; n++ )
				abFalse[ n ] = false;
			m_cf.SetOutputs( abFalse, ControlBase.CommandAction.WriteAlways );
			for( int n = 0; n < anZero.Length; n++ )
				anZero[ n ] = 0;
			m_cf.SetMotors( anZero, ControlBase.CommandAction.WriteAlways );

			m_cf.Close();
			m_ucIO.SetInputsAndSensorsReadOnly( false );
			if( m_bAceConnected )
				m_formFlash.SetInputsAndSensorsReadOnly( false );
		}

		/// <summary>
		/// Matters only when Program.m_nProgType is Connected and no interface is connected; then a
		/// separate test interface must open. Retry tries again, Yes chooses another interface and
		/// builds a new test interface, and any other answer closes the main window and returns
		/// false.
		/// </summary>
		private bool TestConnectedVersion()
		{
			if( Program.m_nProgType != Program.ProgType.Connected )
				return true;

			if( DS.m_bInterfaceConnected )
				return true;

			DialogResult			result;
			DialogConnectError		dlg = new DialogConnectError( MT.LU( "APP_E3B" ), MT.LU( "APP_E3H" ), DialogConnectError.MiddleButtonText.Quit );

			ControlBase				cf = m_ch.NewTestConnectedInterface();

			while( true )
			{
				if( cf.Open() )
					break;
				result = dlg.ShowDialog();
				if( result == DialogResult.Retry )
					continue;
				else if( result == DialogResult.Yes )
				{
					menuSelInt_Click( this, new EventArgs() );
					cf = m_ch.NewTestConnectedInterface();
					continue;
				}
				this.Close();
				return false;
			}
			cf.Close();
			return true;
		}

		private void m_timerCommsMonitor_Tick(object sender, EventArgs e)
		{
			// automatically disconnect if needed (stop access first, then do this)
			if( DS.m_bInterfaceConnected && DS.m_bCommsError )
				menuIFDisconnect_Click( sender, e );
		}




		/// <summary>
		/// Keeps m_callback in a field as well as passing it to the timer, so the delegate handed
		/// to native code stays reachable while the timer runs. The arguments ask for a periodic
		/// callback every 55 ms with 5 ms resolution.
		/// </summary>
		private void CoordinatingTimer_Start()
		{
			m_callback = new Win32.TIMECALLBACK( TIMECALLBACK_SendMessage );
			m_uTimerHandle = Win32.timeSetEvent( 55, 5, m_callback, IntPtr.Zero, Win32.EVENT_TYPE.TIME_PERIODIC );
		}

		/// <summary>
		/// Kills the timer, then pumps messages up to five times while a tick is still marked as in
		/// progress, so a posted FullTimerOnThisThread can finish. It returns early once m_nInTimer
		/// is 0. The zeroed m_uTimerHandle is what SetNewIOSize checks.
		/// </summary>
		private void CoordinatingTimer_Stop()
		{
			Win32.timeKillEvent( m_uTimerHandle );
			m_uTimerHandle = 0;
			for( int n = 0; n < 5; n++ )
			{
				if( m_nInTimer == 0 )
					return;
				Application.DoEvents();
			}
		}

		private Win32.TIMECALLBACK			m_callback;
		private uint						m_uTimerHandle;
		private int							m_nInTimer;
		private int							m_nMissed;
		/// <summary>
		/// Runs on the timer's thread. Interlocked.Exchange sets m_nInTimer to 1 and returns the
		/// old value. While a posted tick has not finished, further callbacks only count m_nMissed
		/// and post nothing, so ticks cannot pile up.
		/// </summary>
		private void TIMECALLBACK_SendMessage( uint wTimerID, uint msg, uint dwUser, uint dw1, uint dw2 )
		{
			if( Interlocked.Exchange( ref m_nInTimer, 1) != 0 )
			{
				++m_nMissed;
				return;
			}
			// a callback from Win32 API, have to use this to "hop threads"
			this.BeginInvoke( m_delCallTimer );
		}

		private TimerDelegate		m_delCallTimer;
		/// <summary>
		/// One tick: clear outputs if asked, get inputs from the comms thread or the panels, step
		/// the program once, take outputs from the program or the panels, write them through the
		/// comms thread, refresh highlights and panels, and check breakpoints. Inputs are read
		/// before stepping, so decisions see this tick's inputs, and written after it, so the
		/// outputs reflect this step.
		/// </summary>
		private void FullTimerOnThisThread()
		{
			DS.Time( 0 );
			bool		bRunning = DS.m_bRunning;
			bool		bInt = DS.m_bInterfaceConnected;
			bool		bSingle = DS.m_bSingleStep;
			bool		bLearning = m_nProgState == ProgState.Learn;
			bool		bInGroupChanged = false;
			bool		bChanged = false;
			int			n;
			// Set on connect, start and stop. It clears the master outputs and motors once and
			// marks them changed, so the panels, and the hardware when connected, get zeros on
			// this tick.
			if( DS.m_bZeroOutputsAndMotors )
			{
				for( n = 0; n < DS.m_ioMaster.abOut.Length; n++ )
					DS.m_ioMaster.abOut[ n ] = false;
				for( n = 0; n < DS.m_ioMaster.anMotor.Length; n++ )
					DS.m_ioMaster.anMotor[ n ] = 0;
				DS.m_bZeroOutputsAndMotors = false;
				bChanged = true;
			}

			bool	bDoComms = false;
			// Connected without an error: the comms thread reads inputs while this thread clears
			// the highlights, and the wait below joins the two.
			if( bInt && ! DS.m_bCommsError )
			{
				m_bCommsRead = true;
				m_areDoComms.Set();
				bDoComms = true;
			}

			if( bRunning || bSingle )
			{
				m_scFlowChart.UnHighlight();
				m_scMap.UnHighlight();
				m_ucProcedure.UnHighlight();
			}

			if( bDoComms )
			{
				m_areCommsDone.WaitOne();
				bInGroupChanged = true;
			}
			else
			{
				// Not connected: inputs come from whichever side changed them, the I/O panel or
				// the Ace, each copied under its own mutex. If both changed in the same tick, the
				// Ace copy runs second and wins for the indices it covers.
				if( DS.m_ioWindow.bInGroupChanged )
				{
					DS.m_mutexIOWindow.WaitOne();
					for( int n2 = 0; n2 < DS.m_ioMaster.abIn.Length; n2++ )
						DS.m_ioMaster.abIn[ n2 ] = DS.m_ioWindow.abIn[ n2 ];
					for( int n2 = 0; n2 < DS.m_ioMaster.afSensor.Length; n2++ )
						DS.m_ioMaster.afSensor[ n2 ] = DS.m_ioWindow.afSensor[ n2 ];
					DS.m_ioWindow.bInGroupChanged = false;
					DS.m_mutexIOWindow.ReleaseMutex();
					bInGroupChanged = true;
				}
				if( m_bAceConnected && DS.m_ioAce.bInGroupChanged )
				{
					DS.m_mutexAce.WaitOne();
					for( int n2 = 0; n2 < DS.m_ioAce.abIn.Length; n2++ )
						DS.m_ioMaster.abIn[ n2 ] = DS.m_ioAce.abIn[ n2 ];
					for( int n2 = 0; n2 < DS.m_ioAce.afSensor.Length; n2++ )
						DS.m_ioMaster.afSensor[ n2 ] = DS.m_ioAce.afSensor[ n2 ];
					DS.m_ioAce.bInGroupChanged = false;
					DS.m_mutexAce.ReleaseMutex();
					bInGroupChanged = true;
				}
			}

			// After a hardware read the flag is already true, so the panels show the read inputs
			// on every connected tick.
			if( bInGroupChanged )
			{
				m_ucIO.UpdateInputsAndSensorsFromMaster();
				if( m_bAceConnected )
					m_formFlash.UpdateInputsAndSensorsFromMaster();
			}

			if( bRunning || bSingle )
			{
				SingleStepAllProcedures();
				// A runtime error, or every thread having finished, ends the run. The flags are
				// cleared and StopCode is posted, and this tick skips its write phase. When
				// connected, the zero request StopCode makes clears the outputs on a later tick.
				if( DS.m_strErrorString != null || DS.m_bStopAll )
				{
					DS.m_bRunning = false;
					DS.m_bSingleStep = false;
					if( LevelOptions.Level > 0 )
						m_ucVariables.RunUpdateData();
					BeginInvoke( m_delStopRun );

					Interlocked.Exchange( ref m_nInTimer, 0 );
					DS.Time( 1 );
					++DS.m_nTimeIndex;
					return;
				}
				bChanged = true;
			}
			else if( DS.m_ioWindow.bOutGroupChanged )
			{
				// Not running: outputs follow the I/O panel when it changed, otherwise the Ace
				// below; because of the else-if, the panel wins when both changed.
				DS.m_mutexIOWindow.WaitOne();
				for( int n2 = 0; n2 < DS.m_ioMaster.abOut.Length; n2++ )
					DS.m_ioMaster.abOut[ n2 ] = DS.m_ioWindow.abOut[ n2 ];
				for( int n2 = 0; n2 < DS.m_ioMaster.anMotor.Length; n2++ )
					DS.m_ioMaster.anMotor[ n2 ] = DS.m_ioWindow.anMotor[ n2 ];
				DS.m_ioWindow.bOutGroupChanged = false;
				DS.m_mutexIOWindow.ReleaseMutex();
				bChanged = true;
			}
			else if( m_bAceConnected && DS.m_ioAce.bOutGroupChanged )
			{
				DS.m_mutexAce.WaitOne();
				for( int n2 = 0; n2 < DS.m_ioAce.abOut.Length; n2++ )
					DS.m_ioMaster.abOut[ n2 ] = DS.m_ioAce.abOut[ n2 ];
				for( int n2 = 0; n2 < DS.m_ioAce.anMotor.Length; n2++ )
					DS.m_ioMaster.anMotor[ n2 ] = DS.m_ioAce.anMotor[ n2 ];
				DS.m_ioAce.bOutGroupChanged = false;
				DS.m_mutexAce.ReleaseMutex();
				bChanged = true;
			}

			bDoComms = false;
			// Second comms phase: the thread writes outputs and motors with WriteIfDifferent while
			// the highlights and panels below are updated.
			if( bInt && ! DS.m_bCommsError )
			{
				m_bCommsRead = false;
				m_areDoComms.Set();
				bDoComms = true;
			}

			if( bRunning || bSingle )
			{
				m_scFlowChart.Highlight();
				m_scMap.Highlight();
				m_ucVariables.RunUpdateData();
				m_ucProcedure.Highlight();
			}

			if( bChanged )
			{
				m_ucIO.UpdateOutputsAndMotorsFromMaster();
				if( m_bAceConnected )
					m_formFlash.UpdateOutputsAndMotorsFromMaster();
				// Learn mode reacts to output and motor changes through a posted LearnModeUpdate,
				// which runs after this tick.
				if( bLearning )
					BeginInvoke( m_delLearnUpdate );
			}

			// acknowledgebreakpoint logic; 1) is acknowledge flag 2) is paused or hit break point
			if( DS.m_bAcknowledgeBreakpoints )
			{
				// hit break point, going from running to paused when at break point
				if( bRunning )
				{
					// The first running thread whose current item has a breakpoint pauses the
					// whole program.
					foreach( ControlThread ct in DS.m_alControlThreads )
					{
						if( ct.m_bRunning )
						{
							FlowChartItemBase		ftiCheckBreakpoint = ct.CurrentItem;
							if( ftiCheckBreakpoint.BreakPointSet )
							{
								PauseCode();// this sets bRunning false, so we run this if once only
								break;
							}
						}
					}
				}
			}

			if( bDoComms )
				m_areCommsDone.WaitOne();

			// A single step lasts exactly one tick.
			if( bSingle )
				DS.m_bSingleStep = false;

			// Released at the end, so the next Win32 callback may post another tick.
			Interlocked.Exchange( ref m_nInTimer, 0 );
			DS.Time( 1 );
			++DS.m_nTimeIndex;
		}

		/// <summary>
		/// Waits for each request, performs the read or write that m_bCommsRead chooses against
		/// m_cf, and always signals m_areCommsDone, even after an error, so the waiting tick is
		/// never left blocked. Errors only set DS.m_bCommsError, which the monitor timer acts on.
		/// Analogues are read only after the digital inputs were read successfully.
		/// </summary>
		private void threadComms()
		{
			for(;;)
			{
				m_areDoComms.WaitOne();
				if( m_bCommsRead )
				{
					if( ! m_cf.ReadInputs( ref DS.m_abInputs ) )
						DS.m_bCommsError = true;
					else
					{
						for( int n = 0; n < DS.m_ioMaster.abIn.Length; n++ )
							DS.m_ioMaster.abIn[ n ] = DS.m_abInputs[ n ];
						if( ! m_cf.ReadAllAnalogues( ref DS.m_afAnalogue ) )
							DS.m_bCommsError = true;
						else
						{
							for( int n = 0; n < DS.m_ioMaster.afSensor.Length; n++ )
								DS.m_ioMaster.afSensor[ n ] = DS.m_afAnalogue[ n ];
						}
					}
				}
				else
				{
					if( ! m_cf.SetOutputs( DS.m_ioMaster.abOut, ControlBase.CommandAction.WriteIfDifferent ) )
						DS.m_bCommsError = true;
					else if( ! m_cf.SetMotors( DS.m_ioMaster.anMotor, ControlBase.CommandAction.WriteIfDifferent ) )
						DS.m_bCommsError = true;
				}
				m_areCommsDone.Set();
			}
		}


		/// <summary>
		/// Rebuilds all I/O buffers. Callers must stop the coordinating timer first, since ticks
		/// read these arrays. With an Ace each count is the larger of the interface's and the
		/// Ace's; for example, 8 interface inputs and 16 Ace inputs give 16. The label arrays are
		/// resized and then refilled.
		/// </summary>
		private void SetNewIOSize()
		{
			if( m_uTimerHandle != 0 )
				throw new Exception( "The timer must be stopped before this routine is run." );

			int		nIn, nOut, nSensors, nMotors;
			if( m_bAceConnected )
			{
				nIn = Math.Max( m_capIF.nNumInputs, DS.m_ioAce.abIn.Length );
				nOut = Math.Max( m_capIF.nNumOutputs, DS.m_ioAce.abOut.Length );
				nSensors = Math.Max( m_capIF.nNumSensors, DS.m_ioAce.afSensor.Length );
				nMotors = Math.Max( m_capIF.nNumMotors, DS.m_ioAce.anMotor.Length );
			}
			else
			{
				nIn = m_capIF.nNumInputs;
				nOut = m_capIF.nNumOutputs;
				nSensors = m_capIF.nNumSensors;
				nMotors = m_capIF.nNumMotors;
			}

			DS.m_ioMaster = new DS.IOData( nIn, nOut, nSensors, nMotors );
			DS.m_ioWindow = new DS.IOData( nIn, nOut, nSensors, nMotors );
			DS.m_abInputs = new bool[ nIn ];
			DS.m_afAnalogue = new float[ nSensors ];
			m_ucIO.SetIOSizes();

			Array.Resize( ref DS.m_astrLabelsInputs, nIn );
			Array.Resize( ref DS.m_astrLabelsOutputs, nOut );
			Array.Resize( ref DS.m_astrLabelsSensors, nSensors );
			Array.Resize( ref DS.m_astrLabelsMotors, nMotors );
			SetIOLabels();
		}

		/// <summary>
		/// Labels start empty. With an Ace connected all four kinds come from the Ace; otherwise
		/// only the sensor labels are filled, from the interface.
		/// </summary>
		private void SetIOLabels()
		{
			// the labels
			for( int n = 0; n < DS.m_astrLabelsInputs.Length; n++ )
				DS.m_astrLabelsInputs[ n ] = "";
			for( int n = 0; n < DS.m_astrLabelsOutputs.Length; n++ )
				DS.m_astrLabelsOutputs[ n ] = "";
			for( int n = 0; n < DS.m_astrLabelsSensors.Length; n++ )
				DS.m_astrLabelsSensors[ n ] = "";
			for( int n = 0; n < DS.m_astrLabelsMotors.Length; n++ )
				DS.m_astrLabelsMotors[ n ] = "";

			if( m_bAceConnected )
			{
				m_formFlash.GetInputLabels( ref DS.m_astrLabelsInputs );
				m_formFlash.GetOutputLabels( ref DS.m_astrLabelsOutputs );
				m_formFlash.GetSensorLabels( ref DS.m_astrLabelsSensors );
				m_formFlash.GetMotorLabels( ref DS.m_astrLabelsMotors );
			}
			else
				m_cf.GetSensorLabels( ref DS.m_astrLabelsSensors );

			m_ucIO.SetLabels();
		}

		/// <summary>
		/// Gives each sensor its calibration. When an Ace is connected, it supplies the sensors it
		/// has and the interface supplies the rest. Example: an Ace with 4 sensors and 8 in total
		/// uses the Ace for 0 to 3 and the interface for 4 to 7.
		/// </summary>
		private void SetNewCalibrationUse()
		{
			string	strType;
			string	strUnits;
			float	fR2, fR1, fA;
			int		nC;
			for( int n = 0; n < DS.m_ioMaster.afSensor.Length; n++ )
			{
				if( m_bAceConnected && n < DS.m_ioAce.afSensor.Length )
				{
					m_formFlash.GetCalDetails( n, out strType, out strUnits, out fR2, out fR1, out nC, out fA );
				}
				else
					m_cf.GetCalDetails( n, out strType, out strUnits, out fR2, out fR1, out nC, out fA );
				m_ucIO.SetSensorDetails( n, fR2, fR1, nC, fA );
			}
		}

		/// <summary>
		/// Opens the download dialog at this window's bottom-right corner, in connected or
		/// not-connected mode, with the coordinating timer stopped while it is open. Example: Right
		/// 1280, Bottom 1024, a 400 x 300 dialog and a 3-pixel border place it at (876, 720).
		/// </summary>
		private void menuIFDownload_Click(object sender, System.EventArgs e)
		{
			if( ! CheckDisabledOnDemo() )
				return;

			if( ! TestConnectedVersion() )
				return;

			DialogDownLoad	dlg;
			if( DS.m_bInterfaceConnected )
				dlg = new DialogDownLoad( (ControlDHGProtocol)m_cf, DialogDownLoad.ConnectedMode.Connected );
			else
				dlg = new DialogDownLoad( (ControlDHGProtocol)m_cf, DialogDownLoad.ConnectedMode.NotConnected );
			dlg.IndicateErrorItem += new DialogDownLoad.delEH_GenUse(dlg_IndicateErrorItem);
			dlg.IndicateErrorItemOver += new DialogDownLoad.delEH(dlg_IndicateErrorItemOver);
			Point		pt = new Point( this.Right, this.Bottom );
			pt -= dlg.Size;
			pt -= SystemInformation.FixedFrameBorderSize;
			pt -= new Size( 1, 1 );
			dlg.Location = pt;// right and bottom

			CoordinatingTimer_Stop();
			dlg.ShowDialog();
			CoordinatingTimer_Start();
		}

		/// <summary>
		/// Shows an item that the download dialog reports. The item becomes DS.m_ftiErrorPtr, its
		/// flowchart is displayed and the three views mark it. dlg_IndicateErrorItemOver clears the
		/// pointer and repaints.
		/// </summary>
		private void dlg_IndicateErrorItem(object sender, EventArgsGeneralUse e)
		{
			DS.m_ftiErrorPtr = e.fcib;
			ChangeDisplayTo( DS.m_ftiErrorPtr );
			m_scFlowChart.SelectErrorItem();
			m_scFlowChart.DrawErrorItem();
			m_scMap.DrawErrorItem();
			m_ucProcedure.DrawErrorItem();
		}

		private void dlg_IndicateErrorItemOver(object sender, EventArgs e)
		{
			DS.m_ftiErrorPtr = null;
			m_scFlowChart.Invalidate();
			m_scMap.Invalidate();
			m_ucProcedure.Invalidate();
		}




		// Triggered when the form is about to receive Windows messages
		protected override void WndProc( ref Message m )
		{
			// MM_MCINOTIFY arrives when an MCI command started with notification finishes. The
			// message still goes on to base.WndProc afterwards.
			const int		MM_MCINOTIFY = 0x3B9;

			// Sound events are notified via this message:
			if( m.Msg == MM_MCINOTIFY )
			{
				DS.Sound_Notify( m );
			}
			base.WndProc( ref m );
		}



		/// <summary>
		/// These three forward to DS and are the handlers the constructor registers.
		/// </summary>
		public void MainFrame_Sound_PlayHandler( string strAlias, DS.SoundRepeat nSoundRepeat )
		{
			DS.Sound_Play( strAlias, nSoundRepeat );
		}


		public void MainFrame_Sound_StopHandler()
		{
			DS.Sound_Stop();
		}

		public bool MainFrame_Sound_IsPlayingHandler( string strAlias )
		{
			return DS.Sound_IsPlaying( strAlias );
		}

		#region procedure run modes

		/// <summary>
		/// A full run: every flowchart with a Start-type start item, or only the selected ones,
		/// gets a thread. The state becomes Running only when CommonStart succeeds.
		/// </summary>
		private void menuStart_Click(object sender, System.EventArgs e)
		{
			bool		bAcknowledgeBreakpoints;
			bAcknowledgeBreakpoints = m_bMenuUseBreakpoint;
			if( ! CommonStart( bAcknowledgeBreakpoints, false ) )
				return;

			m_nProgState = ProgState.Running;
			DS.m_bRunning = true;
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// Runs only the displayed flowchart, from its first start item.
		/// </summary>
		private void StartCurrentOnly_Click(object sender, System.EventArgs e)
		{
			bool		bAcknowledgeBreakpoints;
			bAcknowledgeBreakpoints = m_bMenuUseBreakpoint;
			if( ! CommonStart( bAcknowledgeBreakpoints, true ) )
				return;

			m_nProgState = ProgState.Running;
			DS.m_bRunning = true;
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// Prepares a run of the displayed flowchart and pauses it at once, so nothing executes
		/// until Single Step or Resume.
		/// </summary>
		private void SStepCurrentOnly_Click(object sender, System.EventArgs e)
		{
			bool		bAcknowledgeBreakpoints;
			bAcknowledgeBreakpoints = m_bMenuUseBreakpoint;
			if( ! CommonStart( bAcknowledgeBreakpoints, true ) )
				return;

			menuPauseOn_Click( sender, e );
		}

		/// <summary>
		/// Builds DS.m_alControlThreads and prepares the I/O for a run. It returns false when no
		/// controller is reachable, no start item qualifies, or the sound start fails. With an Ace
		/// connected, the cursor moves to the middle of its window. The caller sets the running
		/// state.
		/// </summary>
		private bool CommonStart( bool bAcknowledgeBreakpoints, bool bCurrentOnly )
		{
			if( ! TestConnectedVersion() )
				return false;

			DS.m_bAcknowledgeBreakpoints = bAcknowledgeBreakpoints;

			DS.m_strErrorString = null;

			if( m_bAceConnected )
			{
				Point		pt = new Point( m_formFlash.Width / 2, m_formFlash.Height / 2 );
				Cursor.Position = m_formFlash.PointToScreen( pt );
			}

			// Running only the current flowchart takes its first start item of any type and marks
			// no thread as followed.
			if( bCurrentOnly )
			{
				DS.m_alControlThreads.Clear();
				int		nIndex = m_tscbProcSel.SelectedIndex;
				FlowChart		fc;
				if( nIndex >= 0 )
					fc = (FlowChart)DS.m_alFlowCharts[ nIndex ];
				else
					fc = null;
				if( fc != null )
				{
					// find the appropriateProcedure Start
					FlowChartItemBase		ftiStartToUse = null;
					foreach( FlowChartItemBase fcib in fc.m_alFCI )
					{
						FlowChartItem_Start		ftiholder = fcib as FlowChartItem_Start;
						if( ftiholder != null )
						{
							ftiStartToUse = ftiholder;
							break;
						}
					}
					if( ftiStartToUse != null )
					{
						// let it fly
						ControlThread ct = new ControlThread();
						ct.m_ftiStartToUse = ftiStartToUse;
						ct.m_bStartNeedsCopying = true;
						ct.CurrentItem = null;
						DS.m_alControlThreads.Add( ct );
					}
				}
			}
			else
			{
				// sort out the one to debug
				int			nIndex = m_tscbProcSel.SelectedIndex;
				FlowChart	fc = null;
				if( nIndex >= 0 && nIndex < DS.m_alFlowCharts.Count )
					fc = (FlowChart)DS.m_alFlowCharts[ nIndex ];

				bool		bFollowFCisSet = false;
				// start all controls running with the right start point if they are a startable thing
				DS.m_alControlThreads.Clear();
				foreach( FlowChart fcInfo in DS.m_alFlowCharts )
				{
					// find the appropriateProcedure Start
					FlowChartItemBase		ftiStartToUse = null;
					foreach( FlowChartItemBase fcib in fcInfo.m_alFCI )
					{
						FlowChartItem_Start		ftiholder = fcib as FlowChartItem_Start;
						if( ftiholder != null )
						{
							// A full run starts only from start items of type Start, using the
							// first such item in each flowchart.
							if( ftiholder.m_parameters.m_nFCType == FlowChartItem_Start.StartType.Start )
							{
								ftiStartToUse = ftiholder;
								break;
							}
						}
					}
					if( m_bUseSelectedStarts )
					{
						if( ! m_alSelectedStarts.Contains( fcInfo ) )
							ftiStartToUse = null;
					}

					if( ftiStartToUse != null )
					{
						// let it fly
						ControlThread ct = new ControlThread();
						ct.m_ftiStartToUse = ftiStartToUse;
						ct.m_bStartNeedsCopying = true;
						ct.CurrentItem = null;
						// The thread of the displayed flowchart is followed; if there is none, the
						// first thread is followed.
						if( fcInfo == fc )
						{
							ct.m_bFollowThis = true;
							bFollowFCisSet = true;
						}
						DS.m_alControlThreads.Add( ct );
					}
				}
				if( ! bFollowFCisSet )
					if( DS.m_alControlThreads.Count > 0 )
						((ControlThread)DS.m_alControlThreads[0]).m_bFollowThis = true;
			}


			if( DS.m_alControlThreads.Count == 0 )
			{
				RTLHelp.RTLMessageBoxShow( MT.LU( "START_E1B" ), MT.LU( "START_E1H" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			}

			if( ! DS.Sound_StartProgram( this ) )
				return false;

			// prepare the runtime variables
			DS.Vars_RunTimeInit();
			// update the variables menu
			m_ucVariables.UpdateData();

			// and prepare the io
			m_ucIO.SetOutputsAndMotorsReadOnly( true );
			m_ucVariables.SetReadOnly( true );
			if( m_bAceConnected )
				m_formFlash.SetOutputsAndMotorsReadOnly( true );
			// When connected, the next tick zeros outputs and motors before the program takes
			// over.
			if( DS.m_bInterfaceConnected )
				DS.m_bZeroOutputsAndMotors = true;

			m_scFlowChart.PreRunAction();

			DS.m_bStopAll = false;
			return true;
		}

		private void menuStop_Click(object sender, System.EventArgs e)
		{
			StopCode();
		}

		/// <summary>
		/// Ends a run, from the Stop button or when a tick posts it. Outputs become editable again
		/// and are zeroed on the next tick when connected. After a runtime error, the failing
		/// item's flowchart is shown, the item is marked and the error is reported. Then the
		/// control threads are discarded.
		/// </summary>
		private void StopCode()
		{
			// end the trace
			DS.m_bRunning = false;
			m_nProgState = ProgState.Stopped;

			DS.Sound_StopProgram();

			// and end the controlling
			m_ucIO.SetOutputsAndMotorsReadOnly( false );
			m_ucVariables.SetReadOnly( false );
			if( m_bAceConnected )
				m_formFlash.SetOutputsAndMotorsReadOnly( false );
			if( DS.m_bInterfaceConnected )
				DS.m_bZeroOutputsAndMotors = true;

			if( DS.m_strErrorString != null )
			{
				// highlight error flowchart
				ChangeDisplayTo( DS.m_ftiErrorPtr );
				// highlight error FC item
				m_scFlowChart.SelectErrorItem();
				m_scFlowChart.DrawErrorItem();
				m_scMap.DrawErrorItem();
				m_ucProcedure.DrawErrorItem();

				RTLHelp.RTLMessageBoxShow( DS.m_strErrorString, MT.LU( "GEN_RTE2" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			// and end the showing of a procedure following
			DS.m_ftiErrorPtr = null;
			m_scFlowChart.StopAction();
			m_scMap.StopAction();
			m_ucVariables.StopAction();
			m_ucProcedure.StopAction();
			DS.m_alControlThreads.Clear();
			SetToolbarAndMenuState();
		}

		private void menuPauseOn_Click(object sender, System.EventArgs e)
		{
			PauseCode();
		}

		/// <summary>
		/// Used by the Pause button, by Single Step from Stopped and by a breakpoint hit during a
		/// tick. Threads keep their position; clearing DS.m_bRunning alone stops the stepping.
		/// </summary>
		private void PauseCode()
		{
			// stop the trace
			m_nProgState = ProgState.Paused;
			DS.m_bRunning = false;
			m_ucIO.SetOutputsAndMotorsReadOnly( false );
			m_ucVariables.SetReadOnly( false );
			m_ucVariables.UpdateData();
			if( m_bAceConnected )
				m_formFlash.SetOutputsAndMotorsReadOnly( false );
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// Resume locks the panels again and sets the running flag, and the threads carry on from
		/// their current items.
		/// </summary>
		private void menuPauseOff_Click(object sender, System.EventArgs e)
		{
			m_ucIO.SetOutputsAndMotorsReadOnly( true );
			m_ucVariables.SetReadOnly( true );
			if( m_bAceConnected )
				m_formFlash.SetOutputsAndMotorsReadOnly( true );
			m_nProgState = ProgState.Running;
			DS.m_bRunning = true;
			SetToolbarAndMenuState();
		}

		/// <summary>
		/// From Stopped it starts a full run and pauses it, so the first step only moves each
		/// thread onto its start item. In every case it asks the next tick for one step.
		/// </summary>
		private void menuSingleStep_Click(object sender, System.EventArgs e)
		{
			if( m_nProgState == ProgState.Stopped )
			{
				bool		bAcknowledgeBreakpoints;
				bAcknowledgeBreakpoints = m_bMenuUseBreakpoint;
				if( ! CommonStart( bAcknowledgeBreakpoints, false ) )
					return;
				menuPauseOn_Click( sender, e );
			}
			DS.m_bSingleStep = true;
		}

		/// <summary>
		/// Advances each running thread by one item. A fresh thread's first step only places it on
		/// its start item. Otherwise the current item's links are checked and the step is
		/// dispatched on the item's exact type; an error leaves the thread on the failing item with
		/// DS.m_ftiErrorPtr set. When no thread is left running, DS.m_bStopAll ends the run in the
		/// same tick.
		/// </summary>
		private void SingleStepAllProcedures()
		{
			bool		bContinueRunning = false;
			foreach( ControlThread ct in DS.m_alControlThreads )
			{
				if( ct.m_bRunning )
				{
					if( ct.m_bStartNeedsCopying )
					{
						ct.m_bStartNeedsCopying = false;
						ct.CurrentItem = ct.m_ftiStartToUse;
					}
					else
					{
						FlowChartItemBase		fti = ct.CurrentItem;
						if( ! fti.CheckValidLinks() )
						{
							DS.m_strErrorString = MT.LU( "GEN_RTE1" );
							DS.m_ftiErrorPtr = fti;
							return;
						}
						Type			fctype = fti.GetType();
						// Dispatch compares exact types, so a text item, or any type not listed,
						// leaves CurrentItem unchanged.
						if( fctype == typeof( FlowChartItem_Decision ) )
							ct.CurrentItem = FlowChartItem_Decision.SingleStep( ct, fti );
						else if( fctype == typeof( FlowChartItem_Output ) )
							ct.CurrentItem = FlowChartItem_Output.SingleStep( ct, fti );
						else if( fctype == typeof( FlowChartItem_Process ) )
							ct.CurrentItem = FlowChartItem_Process.SingleStep( ct, fti );
						else if( fctype == typeof( FlowChartItem_Start ) )
							ct.CurrentItem = FlowChartItem_Start.SingleStep( ct, fti );
						else if( fctype == typeof( FlowChartItem_Stop ) )
							ct.CurrentItem = FlowChartItem_Stop.SingleStep( ct, fti );

						if( DS.m_strErrorString != null )
						{
							ct.CurrentItem = fti;
							DS.m_ftiErrorPtr = fti;
							return;
						}
						// Only the followed thread may switch the displayed flowchart, and only
						// when the follow-flowchart option is on.
						if( ct.m_bFollowThis )
						{
							if( ct.m_bFlowChartChanged )
							{
								ct.m_bFlowChartChanged = false;
								if( m_bFollowFlowCharts )
									ChangeDisplayTo( ct.CurrentItem );
							}
						}
					}
					if( ct.m_bRunning )
						bContinueRunning = true;
				}
			}

			// cause this to stop if all finished normally
			if( ! bContinueRunning )
			{
				DS.m_bStopAll = true;
			}
		}

		#endregion procedure run modes







		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrame));
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainFrame";
			this.Text = "Form1";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrame_FormClosing);
			this.Load += new System.EventHandler(this.MainFrame_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}

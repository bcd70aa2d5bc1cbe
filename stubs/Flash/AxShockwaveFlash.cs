// STAND-IN for the Flash player's ActiveX control (there is no Flash player and no COM here).
// It plays no movie. A "movie" file is a text file of the FSCommand lines a simulation sends its
// host when the host sets the variable getDetails, one "command,args" a line (the args are the
// rest of the line after the first comma; a line without a comma has empty args). Blank lines and
// lines starting with '#' are skipped. Everything else the host sets (setInput, setOutput,
// setSensor, setMotor, standAlone) is accepted and dropped, as no simulation runs.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
	/// <summary>
	/// A blank control that sends the lines of its movie file as FSCommand events, through the
	/// project's AxShockwaveFlashEventMulticaster, once the host asks for the details.
	/// </summary>
	public class AxShockwaveFlash : Control, ISupportInitialize
	{
		#region Fields
		private AxShockwaveFlashEventMulticaster m_eventMulticaster;
		private List<string> m_alstrMovieLines;
		private Timer m_timerSend;
		#endregion

		#region Construction
		public AxShockwaveFlash()
		{
			m_eventMulticaster = new AxShockwaveFlashEventMulticaster(this);
			m_alstrMovieLines = new List<string>();
			// The player answers after the host's call has returned, on a later pass of the
			// message loop; a timer gives that order here.
			m_timerSend = new Timer();
			m_timerSend.Interval = 1;
			m_timerSend.Tick += new EventHandler(m_timerSend_Tick);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_timerSend.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region ISupportInitialize
		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
		#endregion

		#region Player calls
		/// <summary>
		/// Reads the movie file. A file that cannot be found loads nothing, so nothing is sent,
		/// as with the player.
		/// </summary>
		public void LoadMovie(int layer, string url)
		{
			m_alstrMovieLines.Clear();
			if (!File.Exists(url))
			{
				return;
			}
			foreach (string strLine in File.ReadAllLines(url))
			{
				if (strLine.Trim().Length == 0 || strLine.StartsWith("#"))
				{
					continue;
				}
				m_alstrMovieLines.Add(strLine);
			}
		}

		/// <summary>
		/// Setting getDetails makes the movie send its lines; other variables are dropped.
		/// </summary>
		public void SetVariable(string name, string value)
		{
			if (name == "getDetails")
			{
				m_timerSend.Start();
			}
		}

		private void m_timerSend_Tick(object sender, EventArgs e)
		{
			m_timerSend.Stop();
			foreach (string strLine in m_alstrMovieLines)
			{
				int nComma = strLine.IndexOf(',');
				if (nComma < 0)
				{
					m_eventMulticaster.FSCommand(strLine, "");
				}
				else
				{
					m_eventMulticaster.FSCommand(strLine.Substring(0, nComma), strLine.Substring(nComma + 1));
				}
			}
		}
		#endregion

		#region Events
		public event _IShockwaveFlashEvents_FSCommandEventHandler FSCommand;

		public void RaiseOnFSCommand(object sender, _IShockwaveFlashEvents_FSCommandEvent e)
		{
			if (FSCommand != null)
			{
				FSCommand(sender, e);
			}
		}

		// The program listens for FSCommand only, and the stand-in sends nothing else; these
		// are here for the multicaster.
		public void RaiseOnFlashCall(object sender, _IShockwaveFlashEvents_FlashCallEvent e)
		{
		}

		public void RaiseOnOnProgress(object sender, _IShockwaveFlashEvents_OnProgressEvent e)
		{
		}

		public void RaiseOnOnReadyStateChange(object sender, _IShockwaveFlashEvents_OnReadyStateChangeEvent e)
		{
		}
		#endregion
	}
}

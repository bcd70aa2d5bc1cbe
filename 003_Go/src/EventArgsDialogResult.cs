using System;
using System.Windows.Forms;

namespace Go
{
	/// <summary>
	/// The result an edit panel finishes with, handed to ScrollableControl_EditFlowChart.RemoveSelection.
	/// </summary>
	public class EventArgsDialogResult : EventArgs
	{
		public DialogResult nP0;

		public EventArgsDialogResult(DialogResult nResult)
		{
			nP0 = nResult;
		}
	}
}

// STAND-IN for the FSCommand event delegate of the Flash player's ActiveX control wrapper (there is
// no Flash player and no COM here). Its event arguments are in the project's own
// 003_Go/src/AxShockwaveFlashObjects/AxShockwaveFlashEvents.cs.

namespace AxShockwaveFlashObjects
{
	/// <summary>
	/// Handles a command sent by the simulation movie to its host.
	/// </summary>
	public delegate void _IShockwaveFlashEvents_FSCommandEventHandler(object sender, _IShockwaveFlashEvents_FSCommandEvent e);
}

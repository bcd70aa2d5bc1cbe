// STAND-IN for the event interface of the Flash player's ActiveX control (there is no Flash player
// and no COM here). It holds the four events the project's AxShockwaveFlashEventMulticaster
// implements; the stand-in AxShockwaveFlash calls them.

namespace ShockwaveFlashObjects
{
	/// <summary>
	/// The calls a simulation movie makes back to its host.
	/// </summary>
	public interface _IShockwaveFlashEvents
	{
		void OnReadyStateChange(int newState);
		void OnProgress(int percentDone);
		void FSCommand(string command, string args);
		void FlashCall(string request);
	}
}

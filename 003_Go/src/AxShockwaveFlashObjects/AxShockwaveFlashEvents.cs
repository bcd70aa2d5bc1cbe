/*
 * Wraps the Flash ActiveX control's event callbacks as event-argument objects and passes them to
 * the hosting control. The COM event interface is implemented by the multicaster. Each callback
 * copies its raw arguments into the matching argument class and hands that object, with the parent
 * control as sender, to the parent's corresponding Raise method.
 */
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
  // -----------------------------------------------------------------------
  // OnReadyStateChange EventsArgs
  public class _IShockwaveFlashEvents_OnReadyStateChangeEvent
  {
    public _IShockwaveFlashEvents_OnReadyStateChangeEvent(int newState)
    {
      this.newState = newState;
    }
    public int newState;
  }

  // -----------------------------------------------------------------------
  // OnProgress  EventsArgs
  public class _IShockwaveFlashEvents_OnProgressEvent
  {
    public _IShockwaveFlashEvents_OnProgressEvent(int percentDone)
    {
      this.percentDone = percentDone;
    }
    public int percentDone;
  }

  // -----------------------------------------------------------------------
  // FSCommand EventsArgs
  public class _IShockwaveFlashEvents_FSCommandEvent
  {
    public _IShockwaveFlashEvents_FSCommandEvent(string command, string args)
    {
      this.command = command;
      this.args    = args;
    }
    public string command;
    public string args;
  }

  // -----------------------------------------------------------------------
  // FlashCall EventsArgs
  public class _IShockwaveFlashEvents_FlashCallEvent
  {
    public _IShockwaveFlashEvents_FlashCallEvent(string request)
    {
      this.request = request;
    }
    public string request;
  }

  // Interface for Flash callback to Host
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  public class AxShockwaveFlashEventMulticaster : ShockwaveFlashObjects._IShockwaveFlashEvents
  {
    /// <summary>
    /// Control that receives every forwarded event; it is also passed as the sender.
    /// </summary>
    private AxShockwaveFlash parent;
    /// <summary>
    /// The owning control passes itself in here, so each callback below reaches the instance that
    /// created this multicaster.
    /// </summary>
    public AxShockwaveFlashEventMulticaster(AxShockwaveFlash parent)
    {
      this.parent = parent;
    }
    // OnReadyStateChange
    virtual public void OnReadyStateChange(int newState)
    {
      // Load states arrive as a plain integer and are stored unchanged in the argument object.
      _IShockwaveFlashEvents_OnReadyStateChangeEvent e = new _IShockwaveFlashEvents_OnReadyStateChangeEvent(newState);
      parent.RaiseOnOnReadyStateChange(parent, e);
    }
    // OnProgress
    virtual public void OnProgress(int percentDone)
    {
      _IShockwaveFlashEvents_OnProgressEvent e = new _IShockwaveFlashEvents_OnProgressEvent(percentDone);
      // Sender and target are the same parent object, so handlers see the control itself as the
      // source.
      parent.RaiseOnOnProgress(parent, e);
    }
    // FSCommand
    virtual public void FSCommand(string command, string args)
    {
      // Command and argument strings are carried through unchanged, including null or empty
      // values.
      _IShockwaveFlashEvents_FSCommandEvent e = new _IShockwaveFlashEvents_FSCommandEvent(command, args);
      parent.RaiseOnFSCommand(parent, e);
    }
    // FlashCall for ExternalInterface
    virtual public void FlashCall(string request)
    {
      // The request string is forwarded whole; nothing here parses it.
      _IShockwaveFlashEvents_FlashCallEvent e = new _IShockwaveFlashEvents_FlashCallEvent(request);
      parent.RaiseOnFlashCall(parent, e);
    }
  }
}

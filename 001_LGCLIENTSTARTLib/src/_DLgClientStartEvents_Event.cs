namespace LGCLIENTSTARTLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The managed event interface of _DLgClientStartEvents; _DLgClientStartEvents_EventProvider
    /// connects its events to the control's connection point.
    /// </summary>
    [ComEventInterface(typeof(_DLgClientStartEvents), typeof(_DLgClientStartEvents_EventProvider))]
    public interface _DLgClientStartEvents_Event
    {
    }
}

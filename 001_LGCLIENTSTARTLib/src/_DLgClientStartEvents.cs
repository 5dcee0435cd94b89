namespace LGCLIENTSTARTLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The control's event dispinterface; its IID is the one that
    /// _DLgClientStartEvents_EventProvider.Init looks up. The control declares no events.
    /// </summary>
    [Guid("29AB1E31-EA11-4816-8F33-FC97B2CE3E65"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    public interface _DLgClientStartEvents
    {
    }
}

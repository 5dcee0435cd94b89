namespace LGCLIENTSTARTLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass interface: it shares the Guid of _DLgClientStart, and new LgClientStart()
    /// creates the LgClientStartClass named in the CoClass attribute.
    /// </summary>
    [ComImport, Guid("A6615AF5-074F-4D46-9F6D-82887B86073F"), CoClass(typeof(LgClientStartClass))]
    public interface LgClientStart : _DLgClientStart, _DLgClientStartEvents_Event
    {
    }
}

/*
 * Event sink registered with the control's connection point. m_dwCookie holds the registration
 * cookie that the event provider later passes to Unadvise.
 */
namespace LGCLIENTSTARTLib
{
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _DLgClientStartEvents_SinkHelper : _DLgClientStartEvents
    {
        public int m_dwCookie;

        internal _DLgClientStartEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }
}

/*
 * Connects managed handlers to the control's event interface through COM connection points. The
 * constructor stores the control as an IConnectionPointContainer, and Init looks up the connection
 * point for the event interface and creates the sink list. Finalize then unadvises every stored
 * sink by its cookie and releases the point.
 */
namespace LGCLIENTSTARTLib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    internal sealed partial class _DLgClientStartEvents_EventProvider : _DLgClientStartEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint point = null;
            // These bytes form the IID of the event interface whose connection point is requested.
            Guid g = new Guid(new byte[] { 0x31, 0x1e, 0xab, 0x29, 0x11, 0xea, 0x16, 0x48, 0x8f, 0x33, 0xfc, 0x97, 0xb2, 0xce, 0x3e, 0x65 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out point);
            this.m_ConnectionPoint = point;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public _DLgClientStartEvents_EventProvider(object container)
        {
            // The cast throws InvalidCastException if the object does not implement
            // IConnectionPointContainer.
            this.m_ConnectionPointContainer = (IConnectionPointContainer) container;
        }

        public void Dispose()
        {
            // SuppressFinalize keeps the runtime from finalizing this object again after the
            // cleanup just done.
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unadvises every sink helper from the connection point that Init found and releases it;
        /// before Init there is no connection point and nothing to do.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_DLgClientStartEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
        }
    }
}

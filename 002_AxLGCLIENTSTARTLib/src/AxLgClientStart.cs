/*
 * Hosts a COM ActiveX control on a Windows Forms surface by deriving from AxHost and passing calls
 * through to it. The base class creates the control from the class id given to its constructor. It
 * then calls AttachInterfaces to cache the control's dispatch interface in ocx, and CreateSink to
 * hook an event receiver to the control's connection point; DetachSink removes that hook. Each
 * public wrapper method first checks that ocx was obtained and otherwise throws
 * InvalidActiveXStateException, so calls only work once the underlying instance exists. The
 * multicaster is the object COM calls back into for control events.
 */
using LGCLIENTSTARTLib;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AxLGCLIENTSTARTLib
{
    /// <summary>
    /// DesignTimeVisible lets the designer show the control; the Clsid attribute records the same
    /// class id that the constructor passes to AxHost.
    /// </summary>
    [DesignTimeVisible(true)]
    [AxHost.ClsidAttribute("{b94ebf17-d4ab-4a91-a298-008dda8aefb3}")]
    public class AxLgClientStart : AxHost
    {
        /* BEGIN AXIMP CODE */
        // This region contains code for the management of the ActiveX control.

        private _DLgClientStart ocx;
        /// <summary>
        /// Created in CreateSink and kept here so the connection point keeps a live receiver for as
        /// long as this host exists.
        /// </summary>
        private AxLgClientStartEventMulticaster eventMulticaster;
        /// <summary>
        /// Holds the advise connection made in CreateSink; DetachSink needs it to disconnect, so it
        /// must not be replaced between the two calls.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// AxHost uses this class id string to instantiate the ActiveX control when the host needs
        /// it.
        /// </summary>
        public AxLgClientStart() : base("b94ebf17-d4ab-4a91-a298-008dda8aefb3")
        {
            // Registers AboutBox so an about-box request made through AxHost is routed to the
            // wrapper below, which forwards it to the control.
            SetAboutBoxDelegate(new AxHost.AboutBoxDelegate(AboutBox));
        }

        /// <summary>
        /// If either constructor throws, the exception is swallowed, leaving the control with no
        /// event connection and cookie possibly null.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                // Create a new instance of our event multicaster class.
                eventMulticaster = new AxLgClientStartEventMulticaster(this);
                
                // Connect it to the connection point.
                cookie = new AxHost.ConnectionPointCookie(ocx, 
                    eventMulticaster, typeof(_DLgClientStartEvents));
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// If CreateSink never set cookie, the null dereference in Disconnect is caught here, so
        /// detaching does not throw.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                // Cleanup the connection point.
                cookie.Disconnect();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Called by our base class when ActiveXInstance has been set.
        /// Allows us to initialize our local variables.
        /// </summary>
        protected override void AttachInterfaces()
        {
            // A failing GetOcx or cast is caught, leaving ocx null; the wrappers then report
            // InvalidActiveXStateException rather than failing here.
            try
            {
                // GetOcx returns the underlying COM object, and the cast gives the dispatch
                // interface that every wrapper calls.
                ocx = (_DLgClientStart)GetOcx();
            }
            catch(Exception)
            {
            }
        }
        // END AXIMP CODE

        // This region contains our wrapper methods mapped to the methods
        // in the control.
        #region Wrapper methods for AxLgClientStart

        public virtual System.Int16 DecompressDir(System.String srcPath, System.String desPath)
        {
            // Each wrapper opens with this guard: ocx is null until AttachInterfaces succeeds, and
            // the exception names the method and marks it as a method invoke.
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("DecompressDir", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // The arguments go straight to the control and its Int16 result comes back
                // unchanged; nothing is checked on this side.
                return ocx.DecompressDir(srcPath, desPath);
            }
        }

        public virtual System.Int16 NotifyService(System.String lpvMessage)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("NotifyService", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Returns the control's Int16 as is; this wrapper gives it no meaning of its own.
                return ocx.NotifyService(lpvMessage);
            }
        }

        public virtual System.Boolean DetectService(System.String service_name)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("DetectService", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // The Boolean comes from the control unchanged.
                return ocx.DetectService(service_name);
            }
        }

        public virtual System.String GetProductInfo(System.String szPath)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetProductInfo", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Returned strings are passed back as the control produced them.
                return ocx.GetProductInfo(szPath);
            }
        }

        public virtual System.String GetFileInfo(System.String szPath)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetFileInfo", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                return ocx.GetFileInfo(szPath);
            }
        }

        public virtual System.String GetFileText(System.String szPath)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetFileText", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Same pass-through pattern, with the path argument forwarded as given.
                return ocx.GetFileText(szPath);
            }
        }

        public virtual void RecursiveDelete(System.String szPath)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RecursiveDelete", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Nothing is returned; a COM error raised by the control surfaces to the caller
                // through interop.
                ocx.RecursiveDelete(szPath);
                
            }
        }

        public virtual System.String ApplyCount(System.String strIpPort, System.String strUser, System.String strPID)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("ApplyCount", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // The three strings are forwarded in the order the wrapper receives them.
                return ocx.ApplyCount(strIpPort, strUser, strPID);
            }
        }

        public virtual System.String ReleaseUserCount(System.String strIpPort, System.String strUser, System.String webUrl)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("ReleaseUserCount", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                return ocx.ReleaseUserCount(strIpPort, strUser, webUrl);
            }
        }

        public virtual System.String CheckValid(System.String strIpPort, System.String strPID)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("CheckValid", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                return ocx.CheckValid(strIpPort, strPID);
            }
        }

        public virtual System.String CheckOcx()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("CheckOcx", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Takes no arguments but still needs ocx to be set.
                return ocx.CheckOcx();
            }
        }

        public virtual System.String OnlineCheck(System.String strIpPort, System.String strUser, System.String webUrl)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("OnlineCheck", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                return ocx.OnlineCheck(strIpPort, strUser, webUrl);
            }
        }

        public virtual System.String IniClientInfo(System.String strIpPort, System.String strUser)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("IniClientInfo", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                return ocx.IniClientInfo(strIpPort, strUser);
            }
        }

        public virtual System.Int16 NotifyServiceForStop(System.String lpvMessage)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("NotifyServiceForStop", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Same guard and pass-through as NotifyService, with a separate control method.
                return ocx.NotifyServiceForStop(lpvMessage);
            }
        }

        public virtual void AboutBox()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            else
            {
                // Reached both by direct calls and through the delegate registered in the
                // constructor.
                ocx.AboutBox();
                
            }
        }
        #endregion
    }

    /// <summary>
    /// ClassInterface None stops COM from generating a class interface, so the control sees only
    /// the implemented event interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxLgClientStartEventMulticaster : _DLgClientStartEvents
    {
        
        /// <summary>
        /// Reference to the hosting wrapper, set once in the constructor.
        /// </summary>
        private AxLgClientStart parent;

        public AxLgClientStartEventMulticaster(AxLgClientStart parent)
        {
            this.parent = parent;
        }
                
    }
}

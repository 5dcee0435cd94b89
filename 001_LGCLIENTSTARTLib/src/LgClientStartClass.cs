/*
 * Declares the managed proxy for a creatable ActiveX control. Every method is extern, and its body
 * is supplied by the runtime, which forwards each call to the COM object and marshals each string
 * argument and string result as a BSTR. Callers create it with new, which makes the runtime
 * instantiate the COM class identified by its Guid, and then call the methods directly. Events
 * arrive through the interface named in ComSourceInterfaces.
 */
namespace LGCLIENTSTARTLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterface None means no class interface is generated, so the members are reached only
    /// through the implemented interfaces. The ComSourceInterfaces string is a null-separated list,
    /// and the trailing double null ends it.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), Guid("B94EBF17-D4AB-4A91-A298-008DDA8AEFB3"), ComSourceInterfaces("LGCLIENTSTARTLib._DLgClientStartEvents\0\0"), ClassInterface(ClassInterfaceType.None), ComImport]
    public class LgClientStartClass : _DLgClientStart, LgClientStart, _DLgClientStartEvents_Event
    {
        /// <summary>
        /// -552 is the dispatch id that the OLE control standard reserves for the about box, so
        /// hosts can find this member without knowing its name.
        /// </summary>
        [DispId(-552), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void AboutBox();
        /// <summary>
        /// DispIds on this class must match those on _DLgClientStart. They run from 1 to 14 and are
        /// not declared in numeric order, which does not matter because calls bind by id.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ApplyCount([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser, [MarshalAs(UnmanagedType.BStr)] string strPID);
        [DispId(11), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string CheckOcx();
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string CheckValid([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strPID);
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern short DecompressDir([MarshalAs(UnmanagedType.BStr)] string srcPath, [MarshalAs(UnmanagedType.BStr)] string desPath);
        /// <summary>
        /// The bool return has no MarshalAs, so the interop default for bool applies to the
        /// returned value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern bool DetectService([MarshalAs(UnmanagedType.BStr)] string service_name);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFileInfo([MarshalAs(UnmanagedType.BStr)] string szPath);
        [DispId(6), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFileText([MarshalAs(UnmanagedType.BStr)] string szPath);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetProductInfo([MarshalAs(UnmanagedType.BStr)] string szPath);
        [DispId(13), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string IniClientInfo([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string OnlineCheck([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser, [MarshalAs(UnmanagedType.BStr)] string webUrl);
        [DispId(9), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ReleaseUserCount([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser, [MarshalAs(UnmanagedType.BStr)] string webUrl);
        /// <summary>
        /// RecursiveDelete returns void, so the caller gets no result value back from this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern void RecursiveDelete([MarshalAs(UnmanagedType.BStr)] string szPath);
        /// <summary>
        /// NotifyService and NotifyServiceForStop take the same single string and return a short.
        /// They differ only in DispId, 2 versus 14.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern short NotifyService([MarshalAs(UnmanagedType.BStr)] string lpvMessage);
        [DispId(14), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern short NotifyServiceForStop([MarshalAs(UnmanagedType.BStr)] string lpvMessage);
    }
}

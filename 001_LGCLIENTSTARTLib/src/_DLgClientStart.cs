/*
 * Declares the dispatch interface that LgClientStartClass implements, giving each control method a
 * fixed DispId and marshaling its string parameters as BSTR. Returns are a string, short, bool or
 * nothing. Code that holds the control through this interface makes the same calls as on the
 * class, and the runtime turns each call into an IDispatch invocation by id.
 */
namespace LGCLIENTSTARTLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This is a dispinterface (InterfaceIsIDispatch), so calls are routed by DispId rather than by
    /// vtable slot. The DispIds must stay the same as in LgClientStartClass, or late-bound calls
    /// will reach the wrong member.
    /// </summary>
    [Guid("A6615AF5-074F-4D46-9F6D-82887B86073F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable), ComImport]
    public interface _DLgClientStart
    {
        /// <summary>
        /// AboutBox is the only member here with a negative DispId, and the other fourteen use 1
        /// through 14, each once. Any new member therefore needs an unused id on both this
        /// interface and the class.
        /// </summary>
        [DispId(-552), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AboutBox();
        /// <summary>
        /// Each BStr parameter and return is converted between a managed string and a COM BSTR on
        /// every call, and a null string argument travels as a null BSTR.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ApplyCount([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser, [MarshalAs(UnmanagedType.BStr)] string strPID);
        [DispId(11), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CheckOcx();
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CheckValid([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strPID);
        /// <summary>
        /// DecompressDir and the two Notify members return short, which reaches managed code as a
        /// plain 16-bit value.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short DecompressDir([MarshalAs(UnmanagedType.BStr)] string srcPath, [MarshalAs(UnmanagedType.BStr)] string desPath);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        bool DetectService([MarshalAs(UnmanagedType.BStr)] string service_name);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileInfo([MarshalAs(UnmanagedType.BStr)] string szPath);
        [DispId(6), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileText([MarshalAs(UnmanagedType.BStr)] string szPath);
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetProductInfo([MarshalAs(UnmanagedType.BStr)] string szPath);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string IniClientInfo([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser);
        /// <summary>
        /// OnlineCheck and ReleaseUserCount take the same three string parameters, so arguments
        /// passed in the wrong order still compile. Only the DispId and the name tell the two calls
        /// apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string OnlineCheck([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser, [MarshalAs(UnmanagedType.BStr)] string webUrl);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ReleaseUserCount([MarshalAs(UnmanagedType.BStr)] string strIpPort, [MarshalAs(UnmanagedType.BStr)] string strUser, [MarshalAs(UnmanagedType.BStr)] string webUrl);
        /// <summary>
        /// RecursiveDelete and AboutBox return void, so no result value comes back through this
        /// signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
        void RecursiveDelete([MarshalAs(UnmanagedType.BStr)] string szPath);
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short NotifyService([MarshalAs(UnmanagedType.BStr)] string lpvMessage);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
        short NotifyServiceForStop([MarshalAs(UnmanagedType.BStr)] string lpvMessage);
    }
}

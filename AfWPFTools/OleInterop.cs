/*
 * Declares managed definitions of the COM OLE client-site and OLE-object interfaces, plus the RECT
 * layout they pass, so that an embedded OLE object can be driven from .NET code. The client site
 * is implemented on the managed side and handed to the object through SetClientSite or DoVerb. The
 * object interface is imported and called on an existing COM object. Both interfaces derive from
 * IUnknown, so their methods map to vtable slots by declaration order.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// ComVisible without ComImport lets a managed class implement this interface and expose it to
    /// COM, and the Guid is the interface ID under which COM asks for it.
    /// </summary>
    [ComVisible(true)]
    [Guid("00000118-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
        /// <summary>
        /// PreserveSig returns each HRESULT as an int instead of throwing, so callers and
        /// implementers must check or supply the code themselves.
        /// </summary>
        [PreserveSig]
        int SaveObject();

        [PreserveSig]
        int GetMoniker([In, MarshalAs(UnmanagedType.U4)] int dwAssign, [In, MarshalAs(UnmanagedType.U4)] int dwWhichMoniker, [MarshalAs(UnmanagedType.Interface)] out object moniker);

        [PreserveSig]
        int GetContainer(out object container);

        [PreserveSig]
        int ShowObject();

        [PreserveSig]
        int OnShowWindow(int fShow);

        [PreserveSig]
        int RequestNewObjectLayout();
    }

    /// <summary>
    /// ComImport marks this as a definition of an existing COM interface. The method order must
    /// match the native vtable exactly, because reordering or removing a member shifts every later
    /// call to the wrong slot.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("00000112-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleObject
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetClientSite([In, MarshalAs(UnmanagedType.Interface)] IOleClientSite pClientSite);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetClientSite([MarshalAs(UnmanagedType.Interface)] out IOleClientSite site);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetHostNames([In, MarshalAs(UnmanagedType.LPWStr)] string szContainerApp, [In, MarshalAs(UnmanagedType.LPWStr)] string szContainerObj);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Close([In, MarshalAs(UnmanagedType.U4)] uint dwSaveOption);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetMoniker([In, MarshalAs(UnmanagedType.U4)] uint dwWhichMoniker, [In, MarshalAs(UnmanagedType.Interface)] object pmk);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetMoniker([In, MarshalAs(UnmanagedType.U4)] uint dwAssign, [In, MarshalAs(UnmanagedType.U4)] uint dwWhichMoniker, [MarshalAs(UnmanagedType.Interface)] out object moniker);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int InitFromData([In, MarshalAs(UnmanagedType.Interface)] object pDataObject, [In, MarshalAs(UnmanagedType.Bool)] bool fCreation, [In, MarshalAs(UnmanagedType.U4)] uint dwReserved);

        /// <summary>
        /// Without PreserveSig, the runtime turns a failing HRESULT from this call into an
        /// exception instead of returning it.
        /// </summary>
        int GetClipboardData([In, MarshalAs(UnmanagedType.U4)] uint dwReserved, out object data);

        /// <summary>
        /// lprcPosRect is passed by ref, so the native side reads the RECT in place, while lpmsg
        /// and hwndParent travel as raw IntPtr values.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int DoVerb([In, MarshalAs(UnmanagedType.I4)] int iVerb, [In] IntPtr lpmsg, [In, MarshalAs(UnmanagedType.Interface)] IOleClientSite pActiveSite, [In, MarshalAs(UnmanagedType.I4)] int lindex, [In] IntPtr hwndParent, [In] ref RECT lprcPosRect);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int EnumVerbs(out object e);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int OleUpdate();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int IsUpToDate();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetUserClassID([In, Out] ref Guid pClsid);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetUserType([In, MarshalAs(UnmanagedType.U4)] uint dwFormOfType, [MarshalAs(UnmanagedType.LPWStr)] out string userType);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetExtent([In, MarshalAs(UnmanagedType.U4)] uint dwDrawAspect, [In] object pSizel);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetExtent([In, MarshalAs(UnmanagedType.U4)] uint dwDrawAspect, [Out] object pSizel);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Advise([In, MarshalAs(UnmanagedType.Interface)] IAdviseSink pAdvSink, out int cookie);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Unadvise([In, MarshalAs(UnmanagedType.U4)] int dwConnection);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int EnumAdvise(out object e);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetMiscStatus([In, MarshalAs(UnmanagedType.U4)] uint dwAspect, out int misc);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetColorScheme([In] object pLogpal);
    }

    /// <summary>
    /// C# structs default to sequential layout, so the fields are laid out in declaration order as
    /// the four 32-bit ints left, top, right and bottom that the native RECT expects.
    /// </summary>
    internal struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}

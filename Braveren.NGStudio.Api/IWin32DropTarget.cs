/*
 * COM interface on IUnknown for Win32 drag-and-drop callbacks (enter, over, leave and drop), each
 * returning an int status code, with the allowed drop effect written to pdwEffect.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.Api
{
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWin32DropTarget
    {
        /// <summary>
        /// PreserveSig keeps the int return as the raw HRESULT instead of turning failures into
        /// exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Win32DragEnter(DataObject pDataObj, int grfKeyState, long pt, out int pdwEffect);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Win32DragOver(int grfKeyState, long pt, out int pdwEffect);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Win32DragLeave();
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Win32Drop(DataObject pDataObj, int grfKeyState, long pt, out int pdwEffect);
    }
}

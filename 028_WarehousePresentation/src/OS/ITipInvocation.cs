using System;
using System.Runtime.InteropServices;

namespace Warehouse.Presentation.OS
{
    /// <summary>
    /// COM interface defined by Microsoft for the touch keyboard service. Only the method used to toggle the keyboard is declared.
    /// </summary>
    [ComImport]
    [Guid("37c994e7-432b-4834-a2f7-dce1f13b834b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITipInvocation
    {
        /// <summary>
        /// With an IUnknown-based interface, declaration order fixes the vtable slots. No method
        /// may be added before this one.
        /// </summary>
        void Toggle(IntPtr hwnd);
    }
}

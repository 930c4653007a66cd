/*
 * Declares the P/Invoke entry points of the native FCatMngr library. A manager handle comes from
 * gMXIFCatMngr or from gMXIFCatMngrModule for a named module. Node handles are then reached from
 * that manager by index, from a node by type and index, or by matching an attribute value. Each
 * lookup or attribute read reports an FCatResult and hands its value back through an out
 * parameter.
 */
using System;
using System.Runtime.InteropServices;
namespace Vector.MOST
{
    /// <summary>
    /// Calls into the host program's native catalogue manager; managers and nodes are handles.
    /// </summary>
    static unsafe class NativeMethods
    {
        /// <summary>
        /// The bare library name lets the runtime's DllImport probing add the platform's prefix and
        /// extension.
        /// </summary>
        const string FCatMngr = "FCatMngr";

        [DllImport(FCatMngr)]
        internal static extern ulong gMXIFCatMngr();
        [DllImport(FCatMngr)]
        internal static extern ulong gMXIFCatMngrModule(string moduleName);
        /// <summary>
        /// The path is a raw byte pointer, so the caller supplies the encoded bytes and keeps them
        /// fixed for the call; this pointer is why the class is unsafe.
        /// </summary>
        [DllImport(FCatMngr)]
        internal static extern void gMXTCloseFCat(ulong mngr, sbyte* fcatPath, ushort channel);
        [DllImport(FCatMngr)]
        internal static extern FCatResult gMXTGetFCat(ulong mngr, int index, out ulong node);
        [DllImport(FCatMngr)]
        internal static extern FCatResult gMXTGetSubNodeAt(ulong node, FCatNodeType nodeType, int index, out ulong subNode);
        /// <summary>
        /// Finds the sub-node of the given type whose attribute equals value; for example, Param
        /// with Id 1 selects a parameter by its id.
        /// </summary>
        [DllImport(FCatMngr)]
        internal static extern FCatResult gMXTGetSubNode(ulong node, FCatNodeType nodeType, FCatAttr attr, uint value, out ulong subNode);
        [DllImport(FCatMngr)]
        internal static extern FCatResult gMXTGetAttrNode(ulong node, FCatAttr attr, out ulong value);
        [DllImport(FCatMngr)]
        internal static extern FCatResult gMXTGetAttrInt(ulong node, FCatAttr attr, out int value);
        /// <summary>
        /// The text is returned as an IntPtr, so converting it and owning the native memory stay
        /// with the caller rather than the default string marshaller.
        /// </summary>
        [DllImport(FCatMngr)]
        internal static extern FCatResult gMXTGetAttrString(ulong node, FCatAttr attr, out IntPtr value);
    }
}

/*
 * Mirrors a native structure for platform invoke: fields marshal in declared order with Unicode
 * strings, so reordering or retyping a field changes the layout native code reads.
 */
using System;
using System.Runtime.InteropServices;

namespace AlphaControlAgent.Classes
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ServiceFailureActions
    {
        public int dwResetPeriod;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpRebootMsg;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpCommand;
        public int cActions;
        public IntPtr lpsaActions;
    }
}

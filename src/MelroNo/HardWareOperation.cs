/*
 * Declares P/Invoke bindings to the Windows SetupAPI. SetupDiGetClassDevs returns a handle to a
 * device information set, and SetupDiEnumDeviceInfo fills one SP_DEVINFO_DATA for each index.
 * SetupDiGetDeviceRegistryProperty writes a string property into a StringBuilder, and
 * SetupDiDestroyDeviceInfoList frees the set.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MelroNo
{
    public class HardWareOperation
    {
        public enum SPDRP : uint
        {
            HARDWAREID = 0x01,
            CLASS = 0x07,
            FRIENDLYNAME = 0x0C,
        }

        /// <summary>
        /// The native calls fill this sequential class in place. Set cbSize to the structure's size
        /// before any enumeration, or SetupAPI rejects it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid classGuid;
            public int devInst;
            public UIntPtr reserved;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, uint flags);

        [DllImport("setupapi.dll")]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, [In, Out] SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, [In, Out] SP_DEVINFO_DATA deviceInfoData, SPDRP property,
            uint propertyRegDataType, StringBuilder propertyBuffer, uint propertyBufferSize, IntPtr requiredSize);

        [DllImport("setupapi.dll")]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }
}

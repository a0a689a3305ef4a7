using System;
using System.Runtime.InteropServices;

namespace SelleVan.Editing.Interop
{
    // structures
    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        /// <summary>
        /// Count of GUIDs pointed to by pElems. Must not be negative.
        /// </summary>
        public int cElems;
        /// <summary>
        /// Points to unmanaged memory holding cElems consecutive 16-byte GUIDs. This struct never
        /// frees it.
        /// </summary>
        public IntPtr pElems;

        //convert the structure to a array of guid's
        public Guid[] ToGuidArray()
        {

            // create a new array of guid's
            Guid[] guArray = new Guid[this.cElems];

            for (int i = 0; i < this.cElems; i++)
            {
                //loop thought the guid's 
                IntPtr ptr = new IntPtr(pElems.ToInt64() + Marshal.SizeOf(typeof(Guid)) * i);
                guArray[i] = (Guid)Marshal.PtrToStructure(ptr, typeof(Guid));
            }

            return guArray;
        }
    }
}

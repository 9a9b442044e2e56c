using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace EvvaVik.ZalriNia.Framework.Runtime.InteropServices
{
    /// <summary>
    /// Provides a managed abstraction for unmanaged memory that is allocated by task allocator.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class CoTaskMemHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly int size;

        /// <summary>
        /// True passes ownership to the handle, so ReleaseHandle frees the block on dispose or
        /// finalization.
        /// </summary>
        private CoTaskMemHandle(int size)
            : base(true)
        {
            this.size = size;
        }

        /// <summary>
        /// Gets the size of allocated memory.
        /// </summary>
        public int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Instance allocates memory from the unmanaged memory of the process by using the
        /// CoTaskMemAlloc function.
        /// </summary>
        /// 
        /// <param name="cb">
        /// The required number of bytes in memory.
        /// </param>
        /// 
        /// <returns>
        /// A <see cref="CoTaskMemHandle"/> whose <see cref="SafeHandle.IsInvalid"/> property returns
        /// false. The CoTaskMemHandle object has been initialized with the address of memory block.
        /// </returns>
        /// 
        /// <exception cref="OutOfMemoryException">Insufficient memory is available.</exception>
        public static CoTaskMemHandle Alloc(int cb)
        {
            var result = new CoTaskMemHandle(cb);
            // Together with the empty try, this makes the finally a constrained region, so a
            // thread abort cannot land between allocating and storing the pointer, which would
            // leak the block.
            RuntimeHelpers.PrepareConstrainedRegions();
            
            try { }
            finally
            {
                // AllocCoTaskMem throws OutOfMemoryException on failure, so the handle stays
                // invalid and nothing is freed.
                result.handle = Marshal.AllocCoTaskMem(cb);
            }

            return result;
        }

        /// <summary>
        /// Writes zeroes (null values) to the memory handle block. Use this method to clear
        /// sensitive information after you are done using it.
        /// </summary>
        public void ClearValue()
        {
            // A closed or invalid handle is skipped silently rather than throwing.
            if (this.IsClosed || this.IsInvalid)
            {
                return;
            }

            // Clears exactly the size requested at allocation.
            NativeMethods.ZeroMemory(this.handle, (uint)this.size);
        }

        /// <summary>
        /// Marshals data from a managed object to an unmanaged block of memory.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The instance has been disposed.
        /// </exception>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public void CopyStructureFrom(object structure, bool deleteOld)
        {
            if (this.IsInvalid || this.IsClosed)
            {
                throw new ObjectDisposedException(null);
            }

            // With deleteOld true, substructures of the previous contents are freed first, which
            // requires the block to already hold a valid structure.
            Marshal.StructureToPtr(structure, this.handle, deleteOld);
        }

        /// <summary>
        /// Marshals data from an unmanaged block of memory to a managed object.
        /// </summary>
        /// 
        /// <exception cref="ObjectDisposedException">
        /// The instance has been disposed.
        /// </exception>
        public void CopyStructureTo(object structure)
        {
            if (this.IsInvalid || this.IsClosed)
            {
                throw new ObjectDisposedException(null);
            }

            Marshal.PtrToStructure(this.handle, structure);
        }

        /// <summary>
        /// Copies data from an unmanaged memory pointer to a managed 8-bit unsigned integer array.
        /// </summary>
        public void CopyTo(byte[] destination, int startIndex, int length)
        {
            // No closed or invalid check is made here, unlike the structure methods.
            Marshal.Copy(this.handle, destination, startIndex, length);
        }

        /// <summary>
        /// Copies data from a managed 8-bit unsigned integer array to an unmanaged memory pointer.
        /// </summary>
        public void CopyFrom(byte[] source, int startIndex, int length)
        {
            Marshal.Copy(source, startIndex, this.handle, length);
        }

        /// <summary>
        /// Frees all substructures that the specified unmanaged memory block points to.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The instance has been disposed.
        /// </exception>
        public void DestroyStructure(Type structureType)
        {
            if (this.IsInvalid || this.IsClosed)
            {
                throw new ObjectDisposedException(null);
            }

            Marshal.DestroyStructure(this.handle, structureType);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override bool ReleaseHandle()
        {
            // Returning true reports that the release succeeded; FreeCoTaskMem does not report
            // failure.
            Marshal.FreeCoTaskMem(this.handle);
            return true;
        }
    }
}

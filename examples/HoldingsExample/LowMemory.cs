/*
 * Maps memory through libc mmap at an address that fits in a positive int, so it can be handed
 * over as a 32-bit address. Allocate tries hints from 0x10000000 up to below 0x70000000 in 16 MB
 * steps, 96 hints in all, and returns the first mapping whose end lies below int.MaxValue.
 */
using System;
using System.Runtime.InteropServices;

namespace HoldingsExample
{
    // LabVIEW hands its buffers to Holdings as 32-bit addresses: map them below 2 GB, from low address hints
    public static class LowMemory
    {
        [DllImport("libc")]
        static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

        [DllImport("libc")]
        static extern int munmap(IntPtr address, UIntPtr length);

        const int ReadWrite = 0x3, PrivateAnonymous = 0x22;

        public static int Allocate(int bytes)
        {
            for (long hint = 0x10000000; hint < 0x70000000; hint += 0x1000000)
            {
                IntPtr address = mmap(new IntPtr(hint), new UIntPtr((uint)bytes), ReadWrite, PrivateAnonymous, -1, IntPtr.Zero);
                // The end check keeps the whole buffer addressable as an int, not only its first
                // byte.
                if (address.ToInt64() > 0 && address.ToInt64() + bytes < int.MaxValue) return (int)address.ToInt64();
                // A mapping placed too high is unmapped before the next hint; mmap returns -1 on
                // failure, leaving nothing to release.
                if (address.ToInt64() != -1) munmap(address, new UIntPtr((uint)bytes));
            }
            throw new OutOfMemoryException("No memory below 2 GB");
        }
    }
}

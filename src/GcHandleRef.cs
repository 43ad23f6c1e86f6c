using System;
using System.Runtime.InteropServices;

namespace DotNET_Bridge;

/// <summary>
/// Exactly 4 bytes, so a handle is stored as a 32-bit int and only fits a 32-bit process.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleRef
{
    /// <summary>
    /// Allocates a new handle to the same target, so slot and other can each be released on their
    /// own without freeing the other's.
    /// </summary>
    public static unsafe void CopyHandle(GcHandleRef* slot, GcHandleRef* other)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)other);
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(gcHandle.Target);
        *(int*)slot = (int)intPtr.ToPointer();
    }

    /// <summary>
    /// Frees the handle and zeroes the slot; calling again on the zeroed slot tries to free handle
    /// 0.
    /// </summary>
    public static unsafe void ReleaseHandle(GcHandleRef* slot)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)slot);
        gcHandle.Free();
        *(int*)slot = 0;
    }
}

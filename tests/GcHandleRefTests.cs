/*
 * Checks that copying a handle yields a separate handle to the same object: after the original is
 * released, which zeroes it, the copy still resolves to that object.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace DotNET_Bridge.Tests;

public unsafe class GcHandleRefTests
{
    [Fact]
    public void CopyReachesTargetAfterOriginalIsReleased()
    {
        object target = new object();
        int original = GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToInt32();
        int copy = 0;
        GcHandleRef.CopyHandle((GcHandleRef*)&copy, (GcHandleRef*)&original);
        GcHandleRef.ReleaseHandle((GcHandleRef*)&original);
        Assert.Equal(0, original);
        Assert.Same(target, GCHandle.FromIntPtr(new IntPtr(copy)).Target);
        GcHandleRef.ReleaseHandle((GcHandleRef*)&copy);
    }
}

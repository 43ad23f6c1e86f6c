/*
 * Checks the proxy's reflection path on a small Target type: creation by type name, calls by
 * method name and their results, the exceptions for unknown names, and freeing a handle given at
 * construction.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNET_Bridge.Tests;

public class Target
{
    public int Add(int a, int b)
    {
        return a + b;
    }

    public object[] Echo(params object[] items)
    {
        return items;
    }
}

public class CompositeBridgesObjectTests
{
    private static CompositeBridgesObject MakeTarget()
    {
        // The assembly is set on a proxy that is thrown away, so Target is found only if that
        // setting reaches the proxy made next.
        new CompositeBridgesObject().SetAssembly(typeof(Target).Assembly);
        CompositeBridgesObject proxy = new CompositeBridgesObject();
        proxy.CreateInstance(typeof(Target).FullName);
        return proxy;
    }

    [Fact]
    public void CallByNameReturnsResultOnTypeFromAssemblySetByAnotherProxy()
    {
        Assert.Equal(5, MakeTarget().Invoke("Add", 2, 3));
    }

    [Fact]
    public void WidestOverloadHandsArgumentsOverInOrder()
    {
        // Nineteen ints reach Echo's params array boxed and in order, so the result equals 1
        // through 19.
        object[] got = (object[])MakeTarget().Invoke("Echo", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19);
        Assert.Equal(Enumerable.Range(1, 19).Cast<object>(), got);
    }

    [Fact]
    public void UnknownTypeAndUnknownMethodFail()
    {
        CompositeBridgesObject proxy = MakeTarget();
        Assert.Throws<TypeLoadException>(() => proxy.CreateInstance("DotNET_Bridge.Tests.Missing"));
        Assert.Throws<MissingMethodException>(() => proxy.Invoke("Missing"));
    }

    [Fact]
    public void ReleaseResourcesFreesHandleGivenAtConstruction()
    {
        // The target is made on a thread of its own, so that only the handle keeps it alive.
        int handle = 0;
        WeakReference target = null;
        Thread maker = new Thread(() =>
        {
            Target held = new Target();
            target = new WeakReference(held);
            handle = GCHandle.ToIntPtr(GCHandle.Alloc(held)).ToInt32();
        });
        maker.Start();
        maker.Join();
        CompositeBridgesObject proxy = new CompositeBridgesObject(handle);
        proxy.ReleaseResources();
        GC.Collect();
        // get_dobj reads 0 once released, and after a collection the weak reference finds Target
        // gone, so the freed handle was its last root.
        Assert.Equal(0, proxy.get_dobj());
        Assert.False(target.IsAlive);
    }
}

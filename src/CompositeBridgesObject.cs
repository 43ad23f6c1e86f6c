/*
 * Wraps an object created by reflection from a shared assembly and calls its methods by name. It
 * also owns an integer GC handle, which it frees exactly once. SetAssembly stores the assembly in
 * a static field, so it must run before CreateInstance on any instance. CreateInstance must run
 * before any Invoke, because Invoke reads dispatch. The many Invoke overloads only pack their
 * arguments, in order, into an array for the array form, which passes them to reflection. The
 * handle in dobj is freed by either ReleaseResources or the finalizer, and zeroing it makes the
 * second path do nothing.
 */
using System;
using System.Reflection;

namespace DotNET_Bridge;

public partial class CompositeBridgesObject
{
    public static bool dvm_dll_load;

    public static bool dvm_successed;

    /// <summary>
    /// Static, so every instance shares one assembly. A call to SetAssembly on any instance changes
    /// which assembly CreateInstance searches for all of them.
    /// </summary>
    public static Assembly Asm;

    /// <summary>
    /// Holds a GC handle value owned by this object. 0 means no handle, which is the state after
    /// the parameterless constructor or after ReleaseNative has freed it.
    /// </summary>
    private int dobj;

    /// <summary>
    /// Target of every Invoke call. It stays null until CreateInstance runs; before that, Invoke
    /// throws NullReferenceException from dispatch.GetType().
    /// </summary>
    private object dispatch;

    /// <summary>
    /// Takes ownership of co_ as the handle in dobj. The caller must not free it as well, since
    /// this object frees it on release or finalization.
    /// </summary>
    public CompositeBridgesObject(int co_)
    {
        dobj = co_;
    }

    public CompositeBridgesObject()
    {
    }

    /// <summary>
    /// Invokes a parameterless method; the empty array lets the default binder match only methods
    /// that take no parameters.
    /// </summary>
    public object Invoke(string method_name)
    {
        return Invoke(method_name, new object[0]);
    }

    /// <summary>
    /// Because object[] is more specific than object, a one-argument call whose argument is already
    /// an object[] binds to the array overload instead and spreads its items as separate arguments.
    /// This overload and the ones below it only fill an array of their own arity, in order.
    /// </summary>
    public object Invoke(string method_name, object p1)
    {
        object[] args = new object[1];
        args[0] = p1;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2)
    {
        object[] args = new object[2];
        args[0] = p1;
        args[1] = p2;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3)
    {
        object[] args = new object[3];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4)
    {
        object[] args = new object[4];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5)
    {
        object[] args = new object[5];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6)
    {
        object[] args = new object[6];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
    {
        object[] args = new object[7];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8)
    {
        object[] args = new object[8];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9)
    {
        object[] args = new object[9];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10)
    {
        object[] args = new object[10];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11)
    {
        object[] args = new object[11];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12)
    {
        object[] args = new object[12];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13)
    {
        object[] args = new object[13];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14)
    {
        object[] args = new object[14];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        args[13] = p14;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15)
    {
        object[] args = new object[15];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        args[13] = p14;
        args[14] = p15;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15, object p16)
    {
        object[] args = new object[16];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        args[13] = p14;
        args[14] = p15;
        args[15] = p16;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15, object p16, object p17)
    {
        object[] args = new object[17];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        args[13] = p14;
        args[14] = p15;
        args[15] = p16;
        args[16] = p17;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15, object p16, object p17, object p18)
    {
        object[] args = new object[18];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        args[13] = p14;
        args[14] = p15;
        args[15] = p16;
        args[16] = p17;
        args[17] = p18;
        return Invoke(method_name, args);
    }

    public object Invoke(string method_name, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15, object p16, object p17, object p18, object p19)
    {
        object[] args = new object[19];
        args[0] = p1;
        args[1] = p2;
        args[2] = p3;
        args[3] = p4;
        args[4] = p5;
        args[5] = p6;
        args[6] = p7;
        args[7] = p8;
        args[8] = p9;
        args[9] = p10;
        args[10] = p11;
        args[11] = p12;
        args[12] = p13;
        args[13] = p14;
        args[14] = p15;
        args[15] = p16;
        args[16] = p17;
        args[17] = p18;
        args[18] = p19;
        return Invoke(method_name, args);
    }

    /// <summary>
    /// Calls the method named method_name on dispatch with args in order and returns its result.
    /// </summary>
    public object Invoke(string method_name, object[] args)
    {
        // With a null binder, reflection picks the method whose parameters fit the runtime types
        // of args. If nothing matches it raises MissingMethodException, and an exception thrown by
        // the target arrives wrapped in TargetInvocationException.
        return dispatch.GetType().InvokeMember(method_name, BindingFlags.InvokeMethod, null, dispatch, args);
    }

    /// <summary>
    /// Makes dispatch a new instance of the named type from the shared assembly.
    /// </summary>
    public void CreateInstance(string type_name)
    {
        // Passing true makes GetType throw when the type name is not found, instead of returning
        // null. Activator then needs a public parameterless constructor. Any earlier dispatch
        // object is replaced, so later Invoke calls go to the new one.
        dispatch = Activator.CreateInstance(Asm.GetType(type_name, true));
    }

    public void SetAssembly(Assembly asm_)
    {
        // Replaces the assembly for every instance, including ones that already created their
        // dispatch object; those keep the object they already have.
        Asm = asm_;
    }

    public int get_dobj()
    {
        // Returns the handle value without giving up ownership. The value stops being valid once
        // ReleaseResources or the finalizer frees it, and after that this returns 0.
        return dobj;
    }

    public void ReleaseResources()
    {
        // Suppressing finalization first means the finalizer will not run a second release.
        // ReleaseNative also zeroes dobj, so calling ReleaseResources twice frees the handle only
        // once.
        GC.SuppressFinalize(this);
        ReleaseNative();
    }

    ~CompositeBridgesObject()
    {
        // Runs only when ReleaseResources was never called, so the handle is still freed when the
        // object is collected.
        ReleaseNative();
    }

    /// <summary>
    /// Frees the GC handle held in dobj and zeroes it; does nothing while dobj is 0.
    /// </summary>
    private unsafe void ReleaseNative()
    {
        if (dobj == 0)
        {
            return;
        }
        // dobj lives inside a movable heap object, so it is pinned while its address is passed as
        // a GcHandleRef pointer. The 4-byte struct layout lets ReleaseHandle read the int and
        // write 0 back into this field.
        fixed (int* slot = &dobj)
        {
            GcHandleRef.ReleaseHandle((GcHandleRef*)slot);
        }
    }
}

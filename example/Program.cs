// Stands in for the native host program: it does the host's part through the bridge's public
// surface only, and prints what comes back.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DotNET_Bridge;

/// <summary>
/// The CrossObject lives in unmanaged memory so its address stays fixed while the handler holds it;
/// it is freed only after ReleaseResources.
/// </summary>
internal static unsafe class Program
{
    private static void Receive(string func_name, int receiver, int method, int factory, int sender, int e)
    {
        Console.WriteLine($"event {func_name}: receiver {receiver}, method {method}, factory {factory}");
        // sender and e arrive as GC handle values held in ints; FromIntPtr turns them back into
        // the objects whose types are printed.
        Console.WriteLine($"sender {GCHandle.FromIntPtr(new IntPtr(sender)).Target.GetType()}, args {GCHandle.FromIntPtr(new IntPtr(e)).Target.GetType()}");
    }

    private static void Main()
    {
        CompositeBridgesObject button = new CompositeBridgesObject();
        button.SetAssembly(typeof(Button).Assembly);
        button.CreateInstance("System.Windows.Forms.Button");
        button.Invoke("set_Text", "Press me");
        Console.WriteLine($"Text: {button.Invoke("get_Text")}");

        // GC.KeepAlive at the end keeps this delegate alive, since native callers reach it only
        // through the function pointer taken from it.
        CrossObject.EventFunction receive = Receive;
        CrossObject* cross = (CrossObject*)Marshal.AllocHGlobal(sizeof(CrossObject));
        cross->Function = Marshal.GetFunctionPointerForDelegate(receive);
        // Receive gets 1, 2 and 3 back as receiver, method and factory.
        EventHandlerClass handler = new EventHandlerClass(cross, "OnClick", 1, 2, 3);
        button.Invoke("add_Click", new EventHandler(handler._EventHandler));
        button.Invoke("PerformClick");

        button.ReleaseResources();
        Marshal.FreeHGlobal((IntPtr)cross);
        GC.KeepAlive(receive);
    }
}

using System;
using System.Runtime.InteropServices;

namespace DotNET_Bridge;

/// <summary>
/// The native object that takes the events of an EventHandlerClass.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CrossObject
{
    /// <summary>
    /// Address of the native function that events go to; it is described by EventFunction.
    /// </summary>
    public IntPtr Function;

    /// <summary>
    /// Takes the handler's name, its receiver, method and factory ids, and the sender and the event
    /// args as GC handles held as ints, valid only during the call.
    /// </summary>
    public delegate void EventFunction(string func_name, int receiver, int method, int factory, int sender, int e);
}

/*
 * Receive is handed to EventHandlerClass as a function pointer inside a CrossObject and records
 * the event name, the three ids and the objects behind the sender and args handles for the asserts
 * to check.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace DotNET_Bridge.Tests;

/// <summary>
/// Plays the native host: its receiver takes the events that EventHandlerClass sends.
/// </summary>
public unsafe class EventHandlerClassTests
{
    private string name;
    private int[] ids;
    private object sender;
    private object args;
    /// <summary>
    /// Holding the delegate in a field keeps it alive as long as the test object, which the
    /// function pointer taken from it relies on.
    /// </summary>
    private readonly CrossObject.EventFunction receive;

    public EventHandlerClassTests()
    {
        receive = Receive;
    }

    private void Receive(string func_name, int receiver, int method, int factory, int sender_, int e)
    {
        name = func_name;
        ids = new[] { receiver, method, factory };
        sender = GCHandle.FromIntPtr(new IntPtr(sender_)).Target;
        args = GCHandle.FromIntPtr(new IntPtr(e)).Target;
        // Setting Handled here lets the second test see that a change made by the receiver stays
        // on the args object the caller passed in.
        if (args is KeyPressEventArgs key)
        {
            key.Handled = true;
        }
    }

    [Fact]
    public void ClickOnButtonMadeThroughProxyReachesNativeReceiver()
    {
        CrossObject cross = new CrossObject { Function = Marshal.GetFunctionPointerForDelegate(receive) };
        // &cross points at a stack local, valid only while this test method runs.
        EventHandlerClass handler = new EventHandlerClass(&cross, "OnClick", 1, 2, 3);
        CompositeBridgesObject button = new CompositeBridgesObject();
        button.SetAssembly(typeof(Button).Assembly);
        button.CreateInstance("System.Windows.Forms.Button");
        button.Invoke("add_Click", new EventHandler(handler._EventHandler));
        button.Invoke("PerformClick");
        Assert.Equal("OnClick", name);
        Assert.Equal(new[] { 1, 2, 3 }, ids);
        Assert.IsType<Button>(sender);
        Assert.IsType<EventArgs>(args);
    }

    [Fact]
    public void HandledSetByNativeReceiverStaysOnEventArgs()
    {
        CrossObject cross = new CrossObject { Function = Marshal.GetFunctionPointerForDelegate(receive) };
        EventHandlerClass handler = new EventHandlerClass(&cross, "OnKeyPress", 1, 2, 3);
        KeyPressEventArgs e = new KeyPressEventArgs('a');
        handler._EventHandler(new TextBox(), e);
        Assert.True(e.Handled);
    }
}

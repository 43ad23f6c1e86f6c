/*
 * Relays Windows Forms events to an unmanaged callback. An instance is created with a pointer to a
 * CrossObject whose Function field holds the callback, plus a name and three integers that are
 * passed back unchanged on every firing. Each _EventHandler overload, one per event args type,
 * forwards to FireEvent. FireEvent wraps sender and args in temporary GC handles, calls the
 * callback, and frees the handles afterwards.
 */
using System.Runtime.InteropServices;
using System;
using System.Windows.Forms;

namespace DotNET_Bridge;

public unsafe partial class EventHandlerClass
{
    /// <summary>
    /// Dereferenced on each firing to read the callback pointer, so the memory it points to must
    /// stay valid for as long as any event can still reach this handler.
    /// </summary>
    protected CrossObject* This;

    protected string FuncName;

    /// <summary>
    /// Receiver, Method and Factory are never read by this class. They are passed to the callback
    /// unchanged on each event, together with FuncName.
    /// </summary>
    protected int Receiver;

    protected int Method;

    protected int Factory;

    public EventHandlerClass(CrossObject* this_, string func_name, int receiver, int method, int factory)
    {
        This = this_;
        FuncName = func_name;
        Receiver = receiver;
        Method = method;
        Factory = factory;
    }

    /// <summary>
    /// Hands sender and e to the native function as GC handles, freed once it returns; e is the
    /// same object, so what the native side sets on it stays after the call.
    /// </summary>
    protected void FireEvent(object sender, EventArgs e)
    {
        // The handle values are valid only during the callback. They are freed in the finally
        // block, so the native side must not keep them after it returns.
        int sender_handle = GCHandle.ToIntPtr(GCHandle.Alloc(sender)).ToInt32();
        int e_handle = GCHandle.ToIntPtr(GCHandle.Alloc(e)).ToInt32();
        try
        {
            // The delegate is rebuilt from the function pointer on every event, so a change to
            // Function in the CrossObject takes effect on the next firing.
            CrossObject.EventFunction fire = Marshal.GetDelegateForFunctionPointer<CrossObject.EventFunction>(This->Function);
            fire(FuncName, Receiver, Method, Factory, sender_handle, e_handle);
        }
        finally
        {
            // Running in finally frees both handles even when the callback throws; ReleaseHandle
            // also zeroes the local copies.
            GcHandleRef.ReleaseHandle((GcHandleRef*)&sender_handle);
            GcHandleRef.ReleaseHandle((GcHandleRef*)&e_handle);
        }
    }

    /// <summary>
    /// Like every overload below, this only forwards to FireEvent. e keeps its concrete type, so
    /// the callback gets the args object itself and can set members such as Handled on a
    /// KeyEventArgs.
    /// </summary>
    public void _EventHandler(object sender, UICuesEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, TreeViewEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ToolBarButtonClickEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, SplitterEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, SelectedGridItemChangedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ScrollEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, QueryContinueDragEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, QueryAccessibilityHelpEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, PropertyValueChangedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, PropertyTabChangedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, PaintEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, NodeLabelEditEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, NavigateEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, MouseEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, MeasureItemEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, LinkLabelLinkClickedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, LinkClickedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, LayoutEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, LabelEditEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, KeyPressEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, KeyEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ItemDragEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ItemCheckEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ItemChangedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, InvalidateEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, InputLanguageChangedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, HelpEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, GiveFeedbackEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, DrawItemEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, DragEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, DateRangeEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ConvertEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ControlEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ContentsResizedEventArgs e)
    {
        FireEvent(sender, e);
    }

    public void _EventHandler(object sender, ColumnClickEventArgs e)
    {
        FireEvent(sender, e);
    }

    /// <summary>
    /// Covers events whose args type has no overload above. When a delegate is bound to this method
    /// group, overload resolution prefers the most specific match, so this one is used only when
    /// none of the others fits.
    /// </summary>
    public void _EventHandler(object sender, EventArgs e)
    {
        FireEvent(sender, e);
    }
}

/*
 * Outgoing COM event interface for the workflow control; its fixed DispIds let script sinks bind
 * by dispatch id. OnMenuShow and OnNameEdit return a value marshalled as a VARIANT. Beside it is
 * an internal managed delegate for click notifications that carries a WFItem and a drawing Point
 * instead of the COM wrappers.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    [Guid("BDC48686-2F7C-448b-8554-4A63E73E9324"), ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWorkflowComEvents
    {
        [DispId(0x60020000)]
        void OnLoad();

        [DispId(0x60020001)]
        void onClick(IWFItemComIncoming wfi, IPointWrapperComIncoming p);

        [DispId(0x60020002)]
        void OnDoubleClick(IPointWrapperComIncoming p);

        [DispId(0x60020003)]
        void OnMenuItemClick(string MenuItemText);

        [DispId(0x60020004)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object OnMenuShow(IContextMenuWrapperComIncoming Menu, IPointWrapperComIncoming p);

        [DispId(0x60020005)]
        void OnDrop(IWFItemComIncoming wfi, IPointWrapperComIncoming p);

        [DispId(0x60020006)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object OnNameEdit(string mode, IWFItemComIncoming wfi, bool saveFlg);
    }

    internal delegate void WorkflowOnClickHandler(WFItem wfi, System.Drawing.Point p);
}

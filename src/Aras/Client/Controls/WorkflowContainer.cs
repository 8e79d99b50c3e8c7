/*
 * Hosts a Workflow child control inside a COM-visible WinForms user control and forwards each COM
 * call to that child. Every public property and COM method passes exceptions to
 * UnhandledErrorHandler.HandleException and rethrows them. The Workflow is created on the Load
 * event, where XmlDoc is parsed, the back color is copied and OnLoad is raised; Clear and the COM
 * Load method replace it with a fresh one. The public Process methods and the WorkflowOnClick
 * subscription turn control-level input into COM events, wrapping points and menus for COM.
 * BaseUri defaults to the assembly's code-base directory and reaches the Workflow through the
 * GetUriCodeBase callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using Aras.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Aras.Client.Controls
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach this
    /// control only through IWorkflowComIncoming and receive events through the IWorkflowComEvents
    /// source interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8CA4DC74-BF7A-4418-93ED-90C40EB74206")]
    [ComSourceInterfaces(typeof(IWorkflowComEvents))]
    [ComVisible(true)]
    public class WorkflowContainer : System.Windows.Forms.UserControl, IWorkflowComIncoming
    {
        /// <summary>
        /// Runs once before the first instance is created; visual styles only take effect for
        /// controls created after EnableVisualStyles, so it has to run here.
        /// </summary>
        static WorkflowContainer()
        {
            UnhandledErrorHandler.AttachThreadExceptionHandler();
            Application.EnableVisualStyles();
        }

        /// <summary>
        /// The Workflow is not created here but in the Load handler or in Clear, so members that
        /// delegate to workflow fail with a NullReferenceException until one of those has run.
        /// </summary>
        public WorkflowContainer()
        {
            // Keeps everything up to the last separator of the code base, e.g. "a/b/c.dll" becomes
            // "a/b/".
            BaseUri = GetCodeBase();
            this.Load += new EventHandler(WorkflowContainer_StartEventHandler);
        }

        /// <summary>
        /// Read only once, in the Load handler; setting it after the control has loaded does not
        /// parse it again.
        /// </summary>
        public string XmlDoc
        {
            get
            {
                try
                {
                    return XMLDOCVar;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
            set
            {
                try
                {
                    XMLDOCVar = value;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Backing store for XmlDoc; stays null unless a caller sets it.
        /// </summary>
        private string XMLDOCVar;

        /// <summary>
        /// The current child control; it is replaced as a whole by Clear and by InsertWorkflow.
        /// </summary>
        private Workflow workflow;
        
        #region Events

        /// <summary>
        /// The two handler types that return object let the host veto default behaviour: a bool
        /// result is read back, and any other value is ignored.
        /// </summary>
        public delegate void OnLoadHandler ();
        public delegate void OnClickHandler (IWFItemComIncoming wfi, IPointWrapperComIncoming p);
        public delegate void OnDoubleClickHandler (IPointWrapperComIncoming p);
        public delegate void OnMenuItemClickHandler(string MenuItemText);
        public delegate object OnMenuShowHandler(IContextMenuWrapperComIncoming Menu, IPointWrapperComIncoming p);
        public delegate void OnDropHandler(IWFItemComIncoming wfi, IPointWrapperComIncoming p);
        public delegate object OnNameEditHandler(string mode, IWFItemComIncoming wfi, bool saveFlg);

        private OnLoadHandler _OnLoadHandler;
        /// <summary>
        /// Lock-free add: if another thread changes the field between the read and the swap,
        /// CompareExchange returns a different value and the loop retries with the new list. Every
        /// event below uses the same pattern.
        /// </summary>
        public event OnLoadHandler OnLoad
        {
            add
            {
                OnLoadHandler combined, original;
                do
                {
                    original = _OnLoadHandler;
                    combined = (OnLoadHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnLoadHandler>(ref _OnLoadHandler, combined, original));
            }
            // Removal uses the same retry loop; removing a handler that was never added leaves the
            // list unchanged.
            remove
            {
                OnLoadHandler combined, original;
                do
                {
                    original = _OnLoadHandler;
                    combined = (OnLoadHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnLoadHandler>(ref _OnLoadHandler, combined, original));
            }
        }
        
        private OnClickHandler _OnClickHandler;
        public event OnClickHandler OnClick
        {
            add
            {
                OnClickHandler combined, original;
                do
                {
                    original = _OnClickHandler;
                    combined = (OnClickHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnClickHandler>(ref _OnClickHandler, combined, original));
            }
            remove
            {
                OnClickHandler combined, original;
                do
                {
                    original = _OnClickHandler;
                    combined = (OnClickHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnClickHandler>(ref _OnClickHandler, combined, original));
            }
        }
        
        private OnDoubleClickHandler _OnDoubleClickHandler;
        public event OnDoubleClickHandler OnDoubleClick
        {
            add
            {
                OnDoubleClickHandler combined, original;
                do
                {
                    original = _OnDoubleClickHandler;
                    combined = (OnDoubleClickHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnDoubleClickHandler>(ref _OnDoubleClickHandler, combined, original));
            }
            remove
            {
                OnDoubleClickHandler combined, original;
                do
                {
                    original = _OnDoubleClickHandler;
                    combined = (OnDoubleClickHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnDoubleClickHandler>(ref _OnDoubleClickHandler, combined, original));
            }
        }

        private OnMenuItemClickHandler _OnMenuItemClickHandler;
        public event OnMenuItemClickHandler OnMenuItemClick
        {
            add
            {
                OnMenuItemClickHandler combined, original;
                do
                {
                    original = _OnMenuItemClickHandler;
                    combined = (OnMenuItemClickHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnMenuItemClickHandler>(ref _OnMenuItemClickHandler, combined, original));
            }
            remove
            {
                OnMenuItemClickHandler combined, original;
                do
                {
                    original = _OnMenuItemClickHandler;
                    combined = (OnMenuItemClickHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnMenuItemClickHandler>(ref _OnMenuItemClickHandler, combined, original));
            }
        }

        private OnMenuShowHandler _OnMenuShowHandler;
        public event OnMenuShowHandler OnMenuShow
        {
            add
            {
                OnMenuShowHandler combined, original;
                do
                {
                    original = _OnMenuShowHandler;
                    combined = (OnMenuShowHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnMenuShowHandler>(ref _OnMenuShowHandler, combined, original));
            }
            remove
            {
                OnMenuShowHandler combined, original;
                do
                {
                    original = _OnMenuShowHandler;
                    combined = (OnMenuShowHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnMenuShowHandler>(ref _OnMenuShowHandler, combined, original));
            }
        }

        private OnDropHandler _OnDropHandler;
        public event OnDropHandler OnDrop
        {
            add
            {
                OnDropHandler combined, original;
                do
                {
                    original = _OnDropHandler;
                    combined = (OnDropHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnDropHandler>(ref _OnDropHandler, combined, original));
            }
            remove
            {
                OnDropHandler combined, original;
                do
                {
                    original = _OnDropHandler;
                    combined = (OnDropHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnDropHandler>(ref _OnDropHandler, combined, original));
            }
        }

        private OnNameEditHandler _OnNameEditHandler;
        public event OnNameEditHandler OnNameEdit
        {
            add
            {
                OnNameEditHandler combined, original;
                do
                {
                    original = _OnNameEditHandler;
                    combined = (OnNameEditHandler)System.Delegate.Combine(original, value);
                }
                while (original != Interlocked.CompareExchange<OnNameEditHandler>(ref _OnNameEditHandler, combined, original));
            }
            remove
            {
                OnNameEditHandler combined, original;
                do
                {
                    original = _OnNameEditHandler;
                    combined = (OnNameEditHandler)System.Delegate.Remove(original, value);
                }
                while (original != Interlocked.CompareExchange<OnNameEditHandler>(ref _OnNameEditHandler, combined, original));
            }
        }
        #endregion

        #region Public Interface Implementation

        /// <summary>
        /// Wraps the Workflow's popup menu so that items the host adds are routed to
        /// workflow.MenuItem_Click.
        /// </summary>
        public IContextMenuWrapperComIncoming GetMenu()
        {
            try
            {
                return new ContextMenuWrapper(workflow.popupMenu, new EventHandler(workflow.MenuItem_Click));
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public string GetXML()
        {
            try
            {
                return workflow.GetXML();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public IActivityComIncoming GetSelectedNode()
        {
            try
            {
                return workflow.GetSelectedNode();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public IWFItemComIncoming HighlightedItem
        {
            get
            {
                try
                {
                    return workflow.HighlightedItem;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }

        public ILinkComIncoming GetSelectedTransition()
        {
            try
            {
                return workflow.GetSelectedTransition();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// Clear runs first so the document is parsed into a brand-new Workflow instead of being
        /// merged into the old one. There is no try block here; exceptions from Clear are reported
        /// by Clear itself, and those from ParseXml propagate without being reported.
        /// </summary>
        void IWorkflowComIncoming.Load(String doc)
        {
            Clear();
            workflow.ParseXml(doc);
        }
        /// <summary>
        /// Removes and disposes the current Workflow, if any, and inserts an empty one; when called
        /// before Load, only the insert happens.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (workflow != null)
                {
                    this.Controls.Remove(workflow);
                    workflow.Dispose();
                }

                InsertWorkflow();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// Used as the base for resolving relative resources through GetUriCodeBase; the
        /// constructor and the HTMLDocumentUri setter both overwrite it.
        /// </summary>
        public string BaseUri
        {
            get
            {
                try
                {
                    return BASEURIVar;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
            set
            {
                try
                {
                    BASEURIVar = value;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }
        private string BASEURIVar;

        public string HTMLDocumentUri
        {
            get
            {
                try
                {
                    return HTMLDOCUMENTURIVar;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
            set
            {
                try
                {
                    // BaseUri is updated before the stored value, so if StripFileName throws (for
                    // example on a null value) neither field changes. For "dir/sub/page.html",
                    // BaseUri becomes "dir/sub/".
                    BaseUri = StripFileName(value);
                    HTMLDOCUMENTURIVar = value;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }
        private string HTMLDOCUMENTURIVar;

        public void DeleteAllItems()
        {
            try
            {
                workflow.DeleteAllItems();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// The COM argument must be the concrete WFItem class; anything else throws
        /// InvalidCastException, which is reported and rethrown.
        /// </summary>
        public void DeleteItem(IWFItemComIncoming item)
        {
            try
            {
                workflow.DeleteItem((WFItem)item);
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public IActivityComIncoming GetNode(string id)
        {
            try
            {
                return workflow.getActivity(id);
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public IPointWrapperComIncoming GetPopupLocation()
        {
            try
            {
                return new PointWrapper(workflow.GetPopupLocation());
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public IActivityComIncoming AddNode(string id)
        {
            try
            {
                return workflow.AddActivity(id);
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public void AddItem(IWFItemComIncoming item)
        {
            try
            {
                // Same cast rule as DeleteItem: only a concrete WFItem is accepted.
                workflow.AddItem((WFItem)item);
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public ILinkComIncoming GetTransition(string id)
        {
            try
            {
                return workflow.getLink(id);
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// When dest is a string, the link is created at once between src and dest and returned.
        /// When dest is omitted or is not a string, src is selected and the workbench switches to
        /// link mode with the pending id, and null is returned because no link exists yet.
        /// </summary>
        public ILinkComIncoming AddTransition(string id, string src, [Optional] object dest)
        {
            try
            {
                Link link = null;
                string destStr = dest as string;
                if (destStr != null)
                    link = AddTransition3(id, src, destStr);
                else
                    AddTransition2(id, src);

                return link;
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        private Link AddTransition3(string id, string src, string dest)
        {
            return workflow.addLink(id, src, dest);
        }

        /// <summary>
        /// If no activity matches src, nothing happens: no selection, no pending id and no mode
        /// change.
        /// </summary>
        private void AddTransition2(string id, string src)
        {
            Activity node = workflow.getActivity(src);

            if (node != null)
            {
                node.SetSelected(true);
                workflow.newLinkId = id;
                workflow.SetWorkbenchMode(Workflow.LINK_MODE);
            }
        }
        public void EnablePopup(bool val)
        {
            try
            {
                workflow.popup_enabled = val;
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }
        /// <summary>
        /// Keeps the text up to and including the last slash or backslash, e.g. "x\\y\\z.dll"
        /// becomes "x\\y\\". Input with no separator, such as "page.html", is returned unchanged.
        /// </summary>
        private static string StripFileName(string Path)
        {
            string name = Path;

            int pos = Path.LastIndexOfAny(new char[] { '/', '\\' });
            if (pos > -1)
                name = Path.Substring(0, pos + 1);

            return name;
        }

        private static string GetCodeBase()
        {
            // Assembly.CodeBase is a URI-style location of the executing assembly, so the result
            // is the directory holding the control's DLL.
            return StripFileName(Assembly.GetExecutingAssembly().CodeBase);
        }

        /// <summary>
        /// Handed to the Workflow as its base-URI callback, so it is evaluated on each call and
        /// follows later BaseUri changes. A null BaseUri falls back to the code base; a relative
        /// string makes the Uri constructor throw UriFormatException.
        /// </summary>
        private Uri GetUriCodeBase()
        {
            string strUriCode = BaseUri;
            return strUriCode != null ? new Uri(strUriCode) : new Uri(GetCodeBase());
          }
        #endregion

        /// <summary>
        /// Gives the new Workflow a reference to this container, wires the base-URI callback and
        /// the click forwarder, and docks it to fill the container.
        /// </summary>
        private void InsertWorkflow()
        {
            workflow = new Workflow(this);
            workflow.GetBaseUri = new Workflow.GetBaseUriFunction(GetUriCodeBase);

            workflow.WorkflowOnClick += new WorkflowOnClickHandler(workflow_WorkflowOnClick);
            this.Controls.Add(workflow);
            workflow.Dock = DockStyle.Fill;
        }

        private void WorkflowContainer_StartEventHandler(Object sender, EventArgs e)
        {
            // Layout is suspended while the child is added and the document parsed, so the control
            // is laid out once when ResumeLayout runs.
            this.SuspendLayout();
            InsertWorkflow();
            string doc = this.XmlDoc;
            if (doc != null)
                workflow.ParseXml(doc);
            // The container takes the Workflow's background color so that no area around the
            // docked child shows a different color.
            this.BackColor = workflow.BackColor;
            // OnLoad fires only after parsing, so handlers already see the loaded diagram.
            if (_OnLoadHandler != null)
                _OnLoadHandler();
            this.ResumeLayout();
        }

        public void ProcessWorkflowDoubleClick(Point p)
        {
            if (_OnDoubleClickHandler != null)
            {
                // Asserts UnmanagedCode so the COM event sinks can be invoked under code access
                // security even when callers further up the stack lack that permission; the assert
                // lasts until this method returns. The other Process methods and the click
                // forwarder repeat this step.
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                _OnDoubleClickHandler(new PointWrapper(p));
            }
        }

        public void ProcessMenuItemClick(string MenuItemText)
        {
            if (_OnMenuItemClickHandler != null)
            {
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                _OnMenuItemClickHandler(MenuItemText);
            }
        }

        /// <summary>
        /// Returns whether the default dropdown menu should still be shown. With no handler, or a
        /// handler that returns a non-bool such as null, the result stays true; only a returned
        /// false suppresses the menu.
        /// </summary>
        public bool ProcessMenuShow(ContextMenuStrip Menu, Point p)
        {
            bool processDropdownMenu = true;

            if (_OnMenuShowHandler != null)
            {
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                // The host gets the same menu wrapper as GetMenu provides, so items it adds during
                // this event also route to workflow.MenuItem_Click. With several handlers, only
                // the last handler's return value is seen.
                object ret = _OnMenuShowHandler(new ContextMenuWrapper(Menu, new EventHandler(workflow.MenuItem_Click)), new PointWrapper(p));
                if (ret is bool)
                    processDropdownMenu = (bool)ret;
            }

            return processDropdownMenu;
        }

        /// <summary>
        /// The WFItem is passed straight through, since it already implements the COM item
        /// interface; only the point needs wrapping.
        /// </summary>
        public void ProcessDrop(WFItem wfi, Point p)
        {
            if (_OnDropHandler != null)
            {
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                _OnDropHandler(wfi, new PointWrapper(p));
            }
        }

        /// <summary>
        /// Returns false only when a handler explicitly returns false; otherwise the name edit goes
        /// ahead, the same convention as ProcessMenuShow.
        /// </summary>
        public bool ProcessNameEdit(string mode, WFItem wfi, bool saveFlg)
        {
            bool processNameEdit = true;

            if (_OnNameEditHandler != null)
            {
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                object ret = _OnNameEditHandler(mode, wfi, saveFlg);
                if (ret is bool)
                    processNameEdit = (bool)ret;
            }

            return processNameEdit;
        }

 
        /// <summary>
        /// Subscribed to the Workflow's WorkflowOnClick in InsertWorkflow; converts the point to a
        /// PointWrapper and raises the COM OnClick event.
        /// </summary>
        private void workflow_WorkflowOnClick(WFItem wfi, Point p)
        {
            if (_OnClickHandler != null)
            {
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                _OnClickHandler(wfi, new PointWrapper(p));
            }
        }
    }
}

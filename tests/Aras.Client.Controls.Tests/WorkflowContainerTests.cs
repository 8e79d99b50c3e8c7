/*
 * Runs WorkflowContainer on a real shown form and checks what a host sees: parsed items, painted
 * pixels, saved XML, menus and mouse-driven events. Show, and the host test that repeats its
 * steps, build the form, load the diagram and pump messages once so loading and painting are done
 * before any assertion. The static helpers reach the Workflow canvas child by reflection to call
 * its non-public mouse handlers, read its private popup menu and render it to a bitmap. Each test
 * records its forms and temporary folders in the instance lists, and Dispose removes both after
 * every test. Parallel runs are turned off for the assembly, so only one test at a time creates
 * forms and pumps messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Aras.Client.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Aras.Client.Controls.Tests
{
    /// <summary>
    /// Each test puts a WorkflowContainer on a shown form, as a host does, and drives it through
    /// its public API; mouse input goes to the canvas's own handlers.
    /// </summary>
    public class WorkflowContainerTests : IDisposable
    {
        /// <summary>
        /// Two-level diagram: node size 30 and default fill #ddeeff for the whole process, and node
        /// "a" overrides fill and name colour. Names and user data carry XML escapes that must come
        /// back decoded. Transition "bad" points at a node id that does not exist, and the tests
        /// expect it to be dropped.
        /// </summary>
        const string Sample =
            "<Process nodeSize=\"30\" nodeBgColor=\"#ddeeff\">" +
            "<Menu default=\"yes\"/>" +
            "<Node id=\"a\" name=\"Start &amp; &quot;go&quot;\" x=\"40\" y=\"40\" label1=\"first\" nameColor=\"#112233\" bgColor=\"#ffe0c0\" mask2=\"badge.png\">" +
            "<userdata key=\"k\" value=\"&lt;v&gt;\"/>" +
            "<list id=\"L\"><userdata key=\"lk\" value=\"lv\"/></list></Node>" +
            "<Node id=\"b\" name=\"Review\" x=\"200\" y=\"40\"/>" +
            "<Node id=\"c\" name=\"Done\" x=\"200\" y=\"200\"/>" +
            "<Transition id=\"t1\" sourceNode=\"a\" destinationNode=\"b\" name=\"go &amp; &lt;stop&gt;\" lineColor=\"#c03030\" nameX=\"5\" nameY=\"6\">" +
            "<Segment x=\"100\" y=\"20\"/><userdata key=\"tk\" value=\"t&quot;v\"/></Transition>" +
            "<Transition id=\"t2\" sourceNode=\"b\" destinationNode=\"c\"/>" +
            "<Transition id=\"bad\" sourceNode=\"b\" destinationNode=\"nowhere\"/>" +
            "</Process>";

        /// <summary>
        /// Every form a test shows, disposed in Dispose.
        /// </summary>
        readonly List<Form> forms = new List<Form>();
        /// <summary>
        /// Temporary image folders made by TempPng, deleted recursively in Dispose.
        /// </summary>
        readonly List<string> dirs = new List<string>();

        /// <summary>
        /// XmlDoc, and BaseUri when given, are set before the container joins the form, in the same
        /// order the host test uses. Passing null xml gives an empty container that a test can fill
        /// later through Load. The single DoEvents runs the messages queued by Show, so layout,
        /// load and first paint have happened before the caller looks.
        /// </summary>
        WorkflowContainer Show(string xml, string baseUri = null)
        {
            Form form = new Form();
            form.Size = new Size(500, 400);
            WorkflowContainer container = new WorkflowContainer();
            container.Dock = DockStyle.Fill;
            container.XmlDoc = xml;
            if (baseUri != null)
                container.BaseUri = baseUri;
            form.Controls.Add(container);
            forms.Add(form);
            form.Show();
            Application.DoEvents();
            return container;
        }

        /// <summary>
        /// First child control of type Workflow, or null when the container has none.
        /// </summary>
        static Workflow Canvas(WorkflowContainer container)
        {
            foreach (Control c in container.Controls)
                if (c is Workflow)
                    return (Workflow)c;
            return null;
        }

        /// <summary>
        /// Calls a non-public handler such as OnMouseDown directly with a one-click MouseEventArgs
        /// and zero wheel delta. The handler runs synchronously with no real input. An unknown
        /// handler name makes GetMethod return null, and the call then throws.
        /// </summary>
        static void Mouse(Workflow canvas, string handler, MouseButtons button, int x, int y)
        {
            typeof(Workflow).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(canvas, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        /// <summary>
        /// Reads the canvas's private popupMenu field, so tests can click its items and check its
        /// visibility without opening it.
        /// </summary>
        static ContextMenuStrip Popup(WorkflowContainer container)
        {
            return (ContextMenuStrip)typeof(Workflow).GetField("popupMenu", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Canvas(container));
        }

        /// <summary>
        /// Renders the canvas into a bitmap the size of the container, so x and y are canvas client
        /// coordinates. The bitmap is disposed once the one pixel is read.
        /// </summary>
        static Color Pixel(WorkflowContainer container, int x, int y)
        {
            using (Bitmap bmp = new Bitmap(container.Width, container.Height))
            {
                Canvas(container).DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                return bmp.GetPixel(x, y);
            }
        }

        /// <summary>
        /// Writes a 12x12 PNG named img.png, filled with one colour, into a fresh uniquely named
        /// temp folder. It returns the folder, not the file, so callers either use it as a base URI
        /// or join "img.png" themselves.
        /// </summary>
        string TempPng(Color color)
        {
            string dir = Path.Combine(Path.GetTempPath(), "wfc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            dirs.Add(dir);
            using (Bitmap bmp = new Bitmap(12, 12))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(color);
                bmp.Save(Path.Combine(dir, "img.png"), ImageFormat.Png);
            }
            return dir;
        }

        /// <summary>
        /// Forms are disposed before folders are deleted.
        /// </summary>
        public void Dispose()
        {
            foreach (Form form in forms)
                form.Dispose();
            foreach (string dir in dirs)
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Repeats a host's own sequence instead of using Show, so OnLoad can be subscribed after
        /// XmlDoc is assigned. Because the handler is attached only after that assignment, loaded
        /// can be true only if the event is raised later, by the time the form is shown and pumped.
        /// </summary>
        [Fact]
        public void HostShowsDiagramAndReadsIt()
        {
            bool loaded = false;
            Form form = new Form();
            forms.Add(form);
            WorkflowContainer container = new WorkflowContainer();
            container.XmlDoc = Sample;
            container.OnLoad += delegate { loaded = true; };
            container.Dock = DockStyle.Fill;
            form.Controls.Add(container);
            form.Show();
            Application.DoEvents();

            // Pixel colours are compared through ToArgb so a named Color and an equal ARGB value
            // match. Point 50,50 lies in a's box 40..70, and 210,50 lies in b's box 200..230.
            Assert.True(loaded);
            Assert.Equal("Start & \"go\"", container.GetNode("a").GetName());
            Assert.Equal("b", container.GetTransition("t1").GetDestinationActivity().GetId());
            // The transition whose destination node is missing is not kept.
            Assert.Null(container.GetTransition("bad"));
            Assert.Equal(200, container.GetNode("b").GetXY().X);

            // Inside step "a" (40,40, side 30) its own background is painted, inside "b" the default.
            Assert.Equal(Color.FromArgb(0xff, 0xe0, 0xc0).ToArgb(), Pixel(container, 50, 50).ToArgb());
            Assert.Equal(Color.FromArgb(0xdd, 0xee, 0xff).ToArgb(), Pixel(container, 210, 50).ToArgb());
        }

        [Fact]
        public void SavedXmlLoadsBackTheSame()
        {
            // Round trip: the second container starts empty and loads the first container's XML
            // through the explicit IWorkflowComIncoming.Load. The equal strings then show that
            // saving what was loaded is stable.
            string saved = Show(Sample).GetXML();
            WorkflowContainer copy = Show(null);
            ((IWorkflowComIncoming)copy).Load(saved);

            Assert.Equal(saved, copy.GetXML());
            ILinkComIncoming t1 = copy.GetTransition("t1");
            // Colours written in lower case in the source come back upper-cased in the form
            // #RRGGBB.
            Assert.Equal("#C03030", t1.GetColor());
            // Segments come back as "x,y" pairs, here the single bend point of t1.
            Assert.Equal("100,20", t1.GetAllSegments());
            Assert.Equal("t\"v", t1.GetUserdata("tk"));
            Assert.Equal("go & <stop>", t1.GetName());
            IActivityComIncoming a = copy.GetNode("a");
            Assert.Contains("nameColor=\"#112233\"", a.GetXML());
            Assert.Equal("lv", a.GetListUserdata("L", "lk"));
            Assert.Equal("<v>", a.GetUserdata("k"));
            Assert.Equal("Start & \"go\"", a.GetName());
            Assert.Equal("#FFE0C0", a.GetBgColor());
            // GetMask(2) returns the value of the mask2 attribute.
            Assert.Equal("badge.png", a.GetMask(2));
            Assert.Equal("first", a.GetLabel1());
        }

        [Fact]
        public void StepImagesResolveAgainstBaseUri()
        {
            // The base URI ends in "/" so that, under URI resolution, the relative src "img.png"
            // lands inside the folder and does not replace its last segment.
            string dir = TempPng(Color.Red);
            WorkflowContainer container = Show(
                "<Process nodeSize=\"30\"><img id=\"r\" src=\"img.png\"/>" +
                "<Node id=\"a\" x=\"40\" y=\"40\" img=\"r\"/><Node id=\"b\" x=\"200\" y=\"40\"/></Process>",
                new Uri(dir + "/").AbsoluteUri);

            // GetImageSrc follows the node's img key to the src of the matching img element, and a
            // node without a key gives null.
            Assert.Equal("img.png", container.GetNode("a").GetImageSrc());
            Assert.Null(container.GetNode("b").GetImageSrc());
            // A new step gets the image key "0", which no <img> has.
            Assert.Null(container.AddNode("n").GetImageSrc());
            // The new node's unmatched key adds no empty img attribute to the saved XML.
            Assert.DoesNotContain("img=\"\"", container.GetXML());
            // 55,55 lies inside a's 30-pixel box at 40,40, and the test expects the red image to
            // be painted there.
            Assert.Equal(Color.Red.ToArgb(), Pixel(container, 55, 55).ToArgb());
        }

        [Fact]
        public void LinkListsFollowNewEndsAndDeletedSteps()
        {
            // At load t2 runs b to c. Moving its destination to a, then its source to c, must
            // remove it from c's predecessor list and b's successor list and add it to a's and
            // c's. Before this a had no predecessors, which is why index 0 is t2.
            WorkflowContainer container = Show(Sample);
            IActivityComIncoming a = container.GetNode("a"), b = container.GetNode("b"), c = container.GetNode("c");
            ILinkComIncoming t2 = container.GetTransition("t2");

            t2.SetDestinationActivity(a);
            t2.SetSourceActivity(c);
            Assert.Equal(0, c.GetPredLinks().Size());
            Assert.Equal(0, b.GetSuccLinks().Size());
            Assert.Same(t2, a.GetPredLinks().ElementAt(0));
            Assert.Same(t2, c.GetSuccLinks().ElementAt(0));

            // Deleting a also deletes t1 (a to b) and t2 (now c to a). These were the only links
            // left, since "bad" was dropped at load, so no Transition element remains.
            container.DeleteItem(a);
            Assert.Equal(0, b.GetPredLinks().Size());
            Assert.Equal(0, c.GetSuccLinks().Size());
            Assert.Null(container.GetTransition("t1"));
            Assert.DoesNotContain("<Transition", container.GetXML());
        }

        [Fact]
        public void AddTransitionNowOrByTheNextClick()
        {
            // With both ends named, AddTransition creates the link at once, or returns null when
            // an end is unknown.
            WorkflowContainer container = Show(Sample);
            Assert.Null(container.AddTransition("x", "a", "nowhere"));
            Assert.Equal("a", container.AddTransition("t3", "c", "a").GetDestinationActivity().GetId());

            // With only the source named, nothing is created yet and the source becomes selected.
            // The next left click on a node ends the link there: 210,210 is inside c's box
            // 200..230, so t4 runs a to c. Together with t1, a then has two successors (t3 ends at
            // a and is not counted).
            Assert.Null(container.AddTransition("t4", "a"));
            Assert.Equal("a", container.GetSelectedNode().GetId());
            Workflow canvas = Canvas(container);
            Mouse(canvas, "OnMouseDown", MouseButtons.Left, 210, 210);
            Mouse(canvas, "OnMouseUp", MouseButtons.Left, 210, 210);

            ILinkComIncoming made = container.GetTransition("t4");
            Assert.Equal("a", made.GetSourceActivity().GetId());
            Assert.Equal("c", made.GetDestinationActivity().GetId());
            Assert.Equal(2, container.GetNode("a").GetSuccLinks().Size());
        }

        [Fact]
        public void MenuItemsDoTheirActionAndReportTheirCommand()
        {
            // The sample's default menu puts "Add Activity" at index 1. The right press at 300,250
            // records where the menu opened, and the new node is placed and selected at exactly
            // that point.
            WorkflowContainer container = Show(Sample);
            ContextMenuStrip popup = Popup(container);
            Assert.Equal("Add Activity", popup.Items[1].Text);
            Mouse(Canvas(container), "OnMouseDown", MouseButtons.Right, 300, 250);
            popup.Items[1].PerformClick();
            IActivityComIncoming added = container.GetSelectedNode();
            Assert.Equal(300, added.GetXY().X);
            Assert.Equal(250, added.GetXY().Y);

            List<string> commands = new List<string>();
            // A custom menu built from MenuItem and Separator elements. An item given only a label
            // reports that label to OnMenuItemClick.
            WorkflowContainer custom = Show("<Process><Menu><MenuItem label=\"Approve\"/><Separator/></Menu></Process>");
            custom.OnMenuItemClick += delegate(string text) { commands.Add(text); };
            Popup(custom).Items[0].PerformClick();

            // An item added by script reports its command id, "cmd7", not its text. The count of 3
            // includes the separator.
            ToolStripMenuItemWrapper item = custom.GetMenu().Add("cmd7", "Seven");
            item.PerformClick();
            Assert.Equal(3, custom.GetMenu().GetItemCount());

            // Submenu images load off the UI thread and come back through its message loop.
            string dir = TempPng(Color.Blue);
            SynchronizationContext previous = SynchronizationContext.Current;
            // A WinForms context is installed only for the submenu load and the earlier one is
            // restored in finally, so later code on this thread sees the context it had.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                ToolStripMenuItemWrapper sub = item.Add("cmd8", "Eight", new Uri(Path.Combine(dir, "img.png")).AbsoluteUri);
                // Polls up to 200 times, pumping messages and sleeping 10 ms each time, so the
                // posted image can arrive (about two seconds at most).
                for (int i = 0; i < 200 && sub.Image == null; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.NotNull(sub.Image);
                sub.PerformClick();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.Equal(new[] { "Approve", "cmd7", "cmd8" }, commands);
        }

        [Fact]
        public void MouseEditingRaisesHostEvents()
        {
            // Each handler appends to one log, so the final assertion also checks the order of
            // events across the whole sequence.
            WorkflowContainer container = Show(Sample);
            Workflow canvas = Canvas(container);
            List<string> log = new List<string>();
            bool allowEdit = false;
            container.OnClick += delegate(IWFItemComIncoming wfi, IPointWrapperComIncoming p) { log.Add("click " + (wfi == null ? "-" : wfi.GetId())); };
            container.OnDrop += delegate(IWFItemComIncoming wfi, IPointWrapperComIncoming p) { log.Add("drop " + wfi.GetId() + " " + p.X + "," + p.Y); };
            container.OnDoubleClick += delegate(IPointWrapperComIncoming p) { log.Add("double"); };
            container.OnMenuShow += delegate(IContextMenuWrapperComIncoming menu, IPointWrapperComIncoming p) { log.Add("menu"); return false; };
            container.OnNameEdit += delegate(string mode, IWFItemComIncoming wfi, bool save) { log.Add("edit " + mode); return allowEdit; };

            // Drag step "a" (40,40) by its inside point 50,50 to 90,120.
            Mouse(canvas, "OnMouseDown", MouseButtons.Left, 50, 50);
            Mouse(canvas, "OnMouseMove", MouseButtons.Left, 70, 80);
            Mouse(canvas, "OnMouseMove", MouseButtons.Left, 90, 120);
            Mouse(canvas, "OnMouseUp", MouseButtons.Left, 90, 120);
            Mouse(canvas, "OnMouseClick", MouseButtons.Left, 90, 120);
            Assert.Equal(80, container.GetNode("a").GetXY().X);
            Assert.Equal(110, container.GetNode("a").GetXY().Y);

            // The answer false keeps the popup menu closed.
            Mouse(canvas, "OnMouseDown", MouseButtons.Right, 400, 300);
            Mouse(canvas, "OnMouseUp", MouseButtons.Right, 400, 300);
            // The empty spot 400,300 still raises OnMenuShow, which logs "menu" before its false
            // answer blocks the menu.
            Assert.False(Popup(container).Visible);

            // Double-click on the name of "b" (below its box at 200,40): refused, then allowed.
            TextBox editor = null;
            // The name editor is the canvas's TextBox child, and if there are several the last one
            // is kept.
            foreach (Control c in canvas.Controls)
                if (c is TextBox)
                    editor = (TextBox)c;
            MethodInfo doubleClick = typeof(Workflow).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
            // 215,80 is below b's box (y 40..70), where its name is drawn. Neither double-click
            // presses again, so both rely on this recorded position. Each double-click logs
            // "double" and then asks OnNameEdit with mode "0", and only a true answer shows the
            // editor.
            Mouse(canvas, "OnMouseDown", MouseButtons.Left, 215, 80);
            doubleClick.Invoke(canvas, new object[] { EventArgs.Empty });
            Assert.False(editor.Visible);
            allowEdit = true;
            doubleClick.Invoke(canvas, new object[] { EventArgs.Empty });
            Assert.True(editor.Visible);
            editor.Text = "Check";
            // EditNameCancel(true) keeps the typed text as the name, hides the editor and raises
            // OnNameEdit once more with mode "2".
            container.GetNode("b").EditNameCancel(true);
            Assert.Equal("Check", container.GetNode("b").GetName());
            Assert.False(editor.Visible);

            Assert.Equal(new[] { "drop a 90,120", "click a", "menu", "double", "edit 0", "double", "edit 0", "edit 2" }, log);
        }

        [Fact]
        public void ScriptChangesRepaintWhereTheStepIsShown()
        {
            // The node sits at y 600, well below the 400-pixel form, so the canvas can scroll.
            // AutoScrollPosition is set to 0,300, and reading it back gives a negative Y for the
            // scrolled amount.
            WorkflowContainer container = Show("<Process nodeSize=\"30\"><Node id=\"a\" x=\"40\" y=\"600\"/></Process>");
            Workflow canvas = Canvas(container);
            canvas.AutoScrollPosition = new Point(0, 300);
            List<Rectangle> invalidated = new List<Rectangle>();
            // Subscribed only after scrolling, so the invalidations caused by the scroll itself
            // are not counted.
            canvas.Invalidated += delegate(object sender, InvalidateEventArgs e) { invalidated.Add(e.InvalidRect); };
            IActivityComIncoming a = container.GetNode("a");

            // Loading selected "a". Scrolled down as far as it goes, "a" is shown that much higher.
            a.SetBgColor("#ff0000");
            // Setting false and then true makes both selection changes real changes even though
            // loading left "a" selected. The four script calls each produce exactly one
            // invalidation.
            a.SetSelected(false);
            a.SetSelected(true);
            a.SetLabel1("below");
            Assert.Equal(4, invalidated.Count);
            // 600 plus the negative scroll Y is where a's top is drawn on screen, so each of the
            // first three regions must cover the drawn box.
            for (int i = 0; i < 3; i++)
                Assert.True(invalidated[i].Contains(new Rectangle(40, 600 + canvas.AutoScrollPosition.Y, 30, 30)), invalidated[i].ToString());
            // Label1 lies outside the step's region, so the whole canvas is redrawn.
            Assert.Equal(canvas.ClientRectangle, invalidated[3]);
        }
    }
}

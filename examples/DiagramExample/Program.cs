/*
 * Builds a window filled by one WorkflowContainer, hands it a fixed process definition as XML
 * text, and prints the control's click and menu events to the console until the window is closed.
 */
using System;
using System.Windows.Forms;
using Aras.Client.Controls;

namespace DiagramExample
{
    /// <summary>
    /// Shows a sample process in a WorkflowContainer: four steps, four transitions and the default
    /// popup menu (right button). Clicks and menu commands are printed to the console.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The Transition attributes sourceNode and destinationNode refer to Node ids, so renaming
        /// a node means changing every transition that names it. Colours are "#rrggbb" text.
        /// </summary>
        const string SampleProcess =
            "<Process nodeSize=\"32\" nodeBgColor=\"#ddeeff\" transitionLineColor=\"#3060a0\">" +
            "<Menu default=\"yes\"/>" +
            "<Node id=\"start\" name=\"Start\" x=\"40\" y=\"60\" label1=\"new request\"/>" +
            "<Node id=\"review\" name=\"Review\" x=\"220\" y=\"60\" label2=\"manager\"/>" +
            "<Node id=\"approve\" name=\"Approve\" x=\"400\" y=\"60\"/>" +
            "<Node id=\"rework\" name=\"Rework\" x=\"220\" y=\"220\" bgColor=\"#ffe0c0\"/>" +
            "<Transition id=\"t1\" sourceNode=\"start\" destinationNode=\"review\" name=\"submit\"/>" +
            "<Transition id=\"t2\" sourceNode=\"review\" destinationNode=\"approve\" name=\"accept\"/>" +
            "<Transition id=\"t3\" sourceNode=\"review\" destinationNode=\"rework\" name=\"reject\" lineColor=\"#c03030\"/>" +
            "<Transition id=\"t4\" sourceNode=\"rework\" destinationNode=\"start\" name=\"resubmit\">" +
            "<Segment x=\"56\" y=\"236\"/></Transition>" +
            "</Process>";

        /// <summary>
        /// Windows Forms needs the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "Process diagram";
            form.Width = 640;
            form.Height = 420;

            WorkflowContainer diagram = new WorkflowContainer();
            diagram.Dock = DockStyle.Fill;
            diagram.XmlDoc = SampleProcess;
            diagram.OnClick += delegate(IWFItemComIncoming item, IPointWrapperComIncoming p)
            {
                // The item can be null, which is printed as "nothing", so GetId is only called
                // when an item is present.
                Console.WriteLine("click at {0},{1} on {2}", p.X, p.Y, item == null ? "nothing" : item.GetId());
            };
            // The command string from the menu is printed as it is received.
            diagram.OnMenuItemClick += delegate(string command) { Console.WriteLine("menu: " + command); };
            form.Controls.Add(diagram);

            // Blocks and pumps messages until the form closes. Both handlers above run on this
            // thread.
            Application.Run(form);
        }
    }
}

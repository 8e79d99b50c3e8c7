/*
 * Loads a single image for an item inside a submenu. It passes the drop-down ToolStrip and one URL
 * to the base loader, then sets the fetched image on the item in AssignImages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    internal class ToolStripImageLoader : ImageLoaderBase
    {
        private string imageUrl;
        private ToolStripMenuItemWrapper toolStripMenuItemWrapper;
        private ToolStrip toolStrip;

        internal ToolStripImageLoader(string imageUrl, 
            ToolStripMenuItemWrapper toolStripMenuItemWrapper, 
            ToolStrip toolStrip) :
            base(toolStrip, new String[] { imageUrl })
        {
            this.imageUrl = imageUrl;
            this.toolStrip = toolStrip;
            this.toolStripMenuItemWrapper = toolStripMenuItemWrapper;
        }

        public override void AssignImages()
        {
            // Layout stays suspended while the image changes, and Invalidate makes the strip
            // repaint with it before layout resumes.
            toolStrip.SuspendLayout();
            toolStripMenuItemWrapper.Image = GetImage(imageUrl);
            toolStrip.Invalidate();
            toolStrip.ResumeLayout();
        }
    }
}

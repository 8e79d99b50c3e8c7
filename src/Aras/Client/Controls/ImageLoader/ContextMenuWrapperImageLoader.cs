/*
 * Loads a single image for a context-menu item. It gives the base loader the owning strip and a
 * one-element URL array, and once the image is fetched, AssignImages puts it on the item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    internal class ContextMenuWrapperImageLoader : ImageLoaderBase
    {
        private string imageUrl;
        private ToolStripMenuItemWrapper toolStripMenuItemWrapper;
        private ContextMenuStrip contextMenuStrip;
        
        internal ContextMenuWrapperImageLoader(string imageUrl, 
            ToolStripMenuItemWrapper toolStripMenuItemWrapper, ContextMenuStrip contextMenuStrip) :
            base(contextMenuStrip, new String[] { imageUrl })
        {
            this.imageUrl = imageUrl;
            this.toolStripMenuItemWrapper = toolStripMenuItemWrapper;
            this.contextMenuStrip = contextMenuStrip;
        }

        public override void AssignImages()
        {
            // Layout is suspended while the image is set, and the strip is invalidated so it
            // repaints with the new image; layout is then resumed.
            contextMenuStrip.SuspendLayout();
            toolStripMenuItemWrapper.Image = GetImage(imageUrl);
            contextMenuStrip.Invalidate();
            contextMenuStrip.ResumeLayout();
        }
    }
}

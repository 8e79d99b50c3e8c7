using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    /// <summary>
    /// Fetches images off the UI thread, then runs AssignImages on the thread that started the
    /// load, unless ImageLoaderManager.Break dropped it because the owner went away.
    /// </summary>
    internal abstract class ImageLoaderBase
    {
        private Control owner;
        private string[] urls;
        private SynchronizationContext context;

        protected ImageLoaderBase(Control owner, string[] urls)
        {
            this.owner = owner;
            this.urls = urls;
        }

        internal Control Owner
        {
            get { return owner; }
        }

        public abstract void AssignImages();

        internal void LoadImages()
        {
            context = SynchronizationContext.Current;
            if (context == null)
            {
                // No message loop to return to: load and assign here.
                Fetch();
                AssignImages();
                return;
            }
            ImageLoaderManager.Add(this);
            ThreadPool.QueueUserWorkItem(delegate
            {
                Fetch();
                context.Post(delegate
                {
                    if (ImageLoaderManager.Remove(this) && !owner.IsDisposed)
                        AssignImages();
                }, null);
            });
        }

        private void Fetch()
        {
            foreach (string url in urls)
                InternalUtils.GetImageA(url);
        }

        protected Image GetImage(string url)
        {
            return InternalUtils.GetImageA(url);
        }
    }
}

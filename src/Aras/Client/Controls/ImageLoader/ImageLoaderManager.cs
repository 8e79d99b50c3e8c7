using System.Collections.Generic;
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    /// <summary>
    /// Keeps the loads in progress, so that those of a disposed menu can be dropped.
    /// </summary>
    internal static class ImageLoaderManager
    {
        private static readonly List<ImageLoaderBase> pending = new List<ImageLoaderBase>();

        internal static void Add(ImageLoaderBase loader)
        {
            lock (pending)
                pending.Add(loader);
        }

        internal static bool Remove(ImageLoaderBase loader)
        {
            lock (pending)
                return pending.Remove(loader);
        }

        internal static void Break(Control owner)
        {
            lock (pending)
                pending.RemoveAll(loader => loader.Owner == owner);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;

namespace Aras.Client
{
    /// <summary>
    /// Colour parsing and image fetching shared by the controls.
    /// </summary>
    public static class InternalUtils
    {
        // Painting asks for every image on each repaint, so each address is fetched once; a failed
        // fetch is kept as null too.
        private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

        /// <summary>
        /// Reads "#rrggbb" (as Workflow writes it) or a colour name.
        /// </summary>
        public static Color StringToColor(string value)
        {
            return ColorTranslator.FromHtml(value);
        }

        /// <summary>
        /// Gets the image at an absolute file:// or http(s):// address; null when it can't be had.
        /// </summary>
        public static Image GetImageA(string url)
        {
            Image image;
            lock (images)
            {
                if (images.TryGetValue(url, out image))
                    return image;
            }
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Credentials = CredentialCache.DefaultCredentials;
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // The image keeps reading its stream, so the copy is not disposed.
                    MemoryStream copy = new MemoryStream();
                    stream.CopyTo(copy);
                    copy.Position = 0;
                    image = Image.FromStream(copy);
                }
            }
            catch (Exception)
            {
                image = null;
            }
            lock (images)
            {
                images[url] = image;
            }
            return image;
        }
    }
}

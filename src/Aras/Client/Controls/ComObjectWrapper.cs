/*
 * Hands a System.Drawing.Point to COM callers as a read-only X and Y pair. Point is a struct, so
 * the wrapper keeps a copy taken at construction, and later changes to the source do not reach it.
 * Each getter reports errors through UnhandledErrorHandler and rethrows.
 */
using Aras.Diagnostics;
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{

    #region class PointWrapper

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7FCBA14D-20B7-4dbf-BD9F-46BC03F4088A")]
    public class PointWrapper : IPointWrapperComIncoming
    {
        internal PointWrapper(System.Drawing.Point point)
        {
            _point = point;
        }

        public int X
        {
            get
            {
                try
                {
                    return _point.X;
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        public int Y
        {
            get
            {
                try
                {
                    return _point.Y;
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        private System.Drawing.Point _point;
    }

    #endregion
}

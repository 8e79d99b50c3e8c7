using System;
using System.Threading;
using System.Windows.Forms;

namespace Aras.Diagnostics
{
    /// <summary>
    /// Reports the exceptions the controls catch. Every caller rethrows after HandleException, so
    /// this only reports; the UI thread handler also keeps an event handler's failure from ending
    /// the host program.
    /// </summary>
    public static class UnhandledErrorHandler
    {
        public static void AttachThreadExceptionHandler()
        {
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
        }

        public static void HandleException(Exception exception)
        {
            Console.Error.WriteLine(exception.ToString());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception);
        }
    }
}

/*
 * Runs a two-argument delegate on a given WPF Dispatcher at Send priority: synchronously when
 * already on the dispatcher's thread, otherwise queued without waiting. Despite its name,
 * BeginInvoke may therefore block until the delegate finishes.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    public class WPFCommandNotificationDispatcher :ICommandNotificationDispatcher
    {
        private Dispatcher _dispatcher;
        public WPFCommandNotificationDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }
        public void BeginInvoke(Delegate d, object a, object b)
        {
            if (_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(DispatcherPriority.Send, d, a,b);
            }
            else
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Send, d, a,b);
            }
        }

    }
}

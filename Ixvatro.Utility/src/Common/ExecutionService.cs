/*
 * Runs an action once, either after a delay on a WPF dispatcher timer or on the first raise of an
 * event. The timer or handler is detached before the action is invoked.
 */
using System;
using System.Windows.Threading;

namespace Ixvatro.Utility.Common
{
    public static class ExecutionService
    {
        public static void DelayedExecute(int delay, Action action)
        {
            // A DispatcherTimer ticks on the dispatcher of the thread that created it, so the
            // action runs on that thread.
            var timer = new DispatcherTimer();

            // The handler is declared as null first so the lambda can refer to itself and detach.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                timer.Tick -= handler;
                timer.Stop();
                action();
            };

            timer.Tick += handler;
            timer.Interval = TimeSpan.FromMilliseconds(delay);
            timer.Start();
        }

        /// <summary>
        /// Adds and unsubscribes an event handler after firing once
        /// </summary>
        public static void AutoUnsubscribeEventExecute(
            Action<EventHandler> subscribe, 
            Action<EventHandler> unsubscribe, 
            Action<object, EventArgs> action)
        {
            EventHandler handler = null;

            handler = (sender, e) =>
                {
                    // Unsubscribing before the action runs means that a raise of the event from
                    // inside the action does not call it again.
                    unsubscribe(handler);
                    action(sender, e);
                };

            subscribe(handler);
        }

        public static void AutoUnsubscribeEventExecute<TEventArgs>(
            Action<EventHandler<TEventArgs>> subscribe,
            Action<EventHandler<TEventArgs>> unsubscribe,
            Action<object, TEventArgs> action)
            where TEventArgs : EventArgs
        {
            EventHandler<TEventArgs> handler = null;

            handler = (sender, e) =>
            {
                unsubscribe(handler);
                action(sender, e);
            };

            subscribe(handler);
        }
    }
}

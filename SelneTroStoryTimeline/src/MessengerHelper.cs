using System;
using GalaSoft.MvvmLight.Messaging;

namespace SelneTro.StoryTimeline
{
    /// <summary>
    /// Token-first wrapper over MvvmLight's <see cref="Messenger.Default"/>, shared by the timeline and the app.
    /// </summary>
    public static class MessengerHelper
    {
        /// <summary>
        /// Sends on the UI dispatcher without waiting when called off it; on the UI thread it sends at once.
        /// </summary>
        public static void Send<T>(Enum token, T message)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Messenger.Default.Send(message, token)));
            }
            else
            {
                Messenger.Default.Send(message, token);
            }
        }

        /// <summary>
        /// Sends and returns only when every listener has run.
        /// </summary>
        public static void SendSyn<T>(Enum token, T message)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(() => Messenger.Default.Send(message, token)));
            }
            else
            {
                Messenger.Default.Send(message, token);
            }
        }

        public static void Register<T>(object recipient, Enum token, Action<T> action)
        {
            Messenger.Default.Register(recipient, token, action);
        }

        public static void Unregister<T>(object recipient, Enum token, Action<T> action)
        {
            Messenger.Default.Unregister(recipient, token, action);
        }
    }
}

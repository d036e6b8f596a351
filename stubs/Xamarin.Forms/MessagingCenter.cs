// Stand-in for Xamarin.Forms' MessagingCenter: subscribers keyed by message, sender type and argument type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        static readonly List<(object subscriber, string message, Type sender, Type args, Action<object, object> callback)> subscriptions = new List<(object, string, Type, Type, Action<object, object>)>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), null, (s, a) => { if (source == null || s == source) callback((TSender)s); });

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) => { if (source == null || s == source) callback((TSender)s, (TArgs)a); });

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        static void Add(object subscriber, string message, Type sender, Type args, Action<object, object> callback)
        {
            lock (subscriptions)
                subscriptions.Add((subscriber, message, sender, args, callback));
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.subscriber == subscriber && s.message == message && s.sender == sender && s.args == args);
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Action<object, object>> callbacks;
            lock (subscriptions)
                callbacks = subscriptions.Where(s => s.message == message && s.sender.IsAssignableFrom(senderType) && s.args == argsType).Select(s => s.callback).ToList();
            foreach (var callback in callbacks)
                callback(sender, args);
        }
    }
}

// Stand-in for Plugin.FirebasePushNotification (written from this app's calls): no token, no messages.
using System;
using System.Collections.Generic;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class FirebasePushNotificationErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public string Identifier { get; set; }
        public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
    }
}

namespace Plugin.FirebasePushNotification
{
#pragma warning disable 67
    public class CrossFirebasePushNotification
    {
        public static CrossFirebasePushNotification Current { get; } = new CrossFirebasePushNotification();

        /// <summary>
        /// Always null in this stub, unlike the plugin, which returns the device's current Firebase
        /// token.
        /// </summary>
        public string Token => null;

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
        public event EventHandler<FirebasePushNotificationErrorEventArgs> OnNotificationError;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;

        /// <summary>
        /// Does nothing in this stub, so no event here is ever raised, unlike the plugin, which
        /// registers with Firebase.
        /// </summary>
        public void RegisterForPushNotifications()
        {
        }
    }
#pragma warning restore 67
}

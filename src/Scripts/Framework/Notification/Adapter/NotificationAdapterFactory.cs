namespace BrataRen.Framework.Notification.Adapter {
    public static class NotificationAdapterFactory {
        public static INotificationAdapter Create() {
            
        #if UNITY_ANDROID
                return new AndroidNotificationAdapter();
        #else
                return new DefaultNotificationAdapter();
        #endif
            
        }
    }
}

 
 namespace ANT_Managed_Library
 {
     /// <summary>
     /// The signature for the event handler that is required for triggering configurable behaviour when channel responses are received from the module.
     /// </summary>
     /// <param name="response">The response that the module provided.</param>
     public delegate void dChannelResponseHandler(ANT_Response response);
 
     /// <summary>
     /// The signature for the event handler that is required for triggering configurable behaviour when notifications are received from the module.
     /// </summary>
     /// <param name="notification">The notification code that the module provided.</param>
     /// <param name="notificationInfo">Any additional information the module provided.</param>
     public delegate void dDeviceNotificationHandler(ANT_Device.DeviceNotificationCode notification, object notificationInfo);
 }

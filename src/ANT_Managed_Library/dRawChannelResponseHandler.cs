using System;
 
 namespace ANT_Managed_Library
 {
     /// <summary>
     /// The signature for the event handler that is required for triggering configurable behaviour when raw channel responses are received from the module.
     /// </summary>
     /// <param name="message">The response that the module provided.</param>
     /// <param name="messageSize">The number of bytes in the message.</param>
     public delegate void dRawChannelResponseHandler(ANT_Device.ANTMessage message, UInt16 messageSize);
 }

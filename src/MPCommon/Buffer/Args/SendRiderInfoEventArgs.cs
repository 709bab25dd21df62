/*
 * Carries one flushed riders-info message together with whether any of the buffered sends it stood
 * in for asked for ordered delivery.
 */
using System;
using MPCommon.Messages;

namespace MPCommon.Buffer.Args{
	public class SendRiderInfoEventArgs : EventArgs{
		public SendRiderInfoEventArgs(bool ordered, RidersInfoMessage message){
			Ordered = ordered;
			Message = message;
		}
		
		public bool Ordered { get; }
		public RidersInfoMessage Message { get; }
	}
}

/*
 * Carries a text message as the payload of an alert event.
 */
using System;

namespace ACS800Library.Events
{
	public class AlertRaisedEventArgs:EventArgs
	{
		public AlertRaisedEventArgs(string message)
		{
			this.Message = message;
		}

	    public string Message { get; set; }
	}
}

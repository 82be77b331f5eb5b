/*
 * The application's exception type, and the event delegate and arguments (an event type and a
 * message) that hosts receive through RemoteEvent.
 */
using System;

namespace SytaVan
{
	public class NTSException : Exception
	{
		/// <summary>
		/// GestError returns the message of this type unchanged, while other exceptions get a
		/// class-name prefix.
		/// </summary>
		public NTSException(string strMessage) : base(strMessage)
		{
		}
	}

	public delegate void NTSEventHandler(object sender, NTSEventArgs e);

	public class NTSEventArgs : EventArgs
	{
		public string TipoEvento;
		public string Message;

		public NTSEventArgs(string strTipoEvento, string strMessage)
		{
			TipoEvento = strTipoEvento;
			Message = strMessage;
		}
	}
}

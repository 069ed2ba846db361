/*
 * Raises an event for each Windows message this MessageWindow receives, before the base class
 * processes it. WndProc wraps the message in event args, keeps them in a field and calls
 * OnMessageReceived, which invokes the handlers attached through the synchronized accessors.
 */
using System;
using Microsoft.WindowsCE.Forms;
namespace MiveRix.Embedded.Utility
{
	internal class AsyncMessageWindow : MessageWindow
	{
		private MessageReceivedEventHandler  messageReceivedHandler;

		private  MessageReceivedEventArgs ReceivedMessage;

		public event MessageReceivedEventHandler MessageReceived
		{
			// Synchronized on the instance so that concurrent subscribe and unsubscribe calls
			// cannot lose a combined delegate.
			[System.Runtime.CompilerServices.MethodImpl(
				System.Runtime.CompilerServices.MethodImplOptions
				 .Synchronized)]
			add { messageReceivedHandler = (MessageReceivedEventHandler)Delegate.Combine(messageReceivedHandler, value); }

			[System.Runtime.CompilerServices.MethodImpl(
				System.Runtime.CompilerServices.MethodImplOptions
				 .Synchronized)]
			remove { messageReceivedHandler = (MessageReceivedEventHandler)Delegate.Remove(messageReceivedHandler, value); }
		}

		public class MessageReceivedEventArgs : EventArgs
		{
			private readonly  Message ReceivedMsg;

			public MessageReceivedEventArgs(ref Message ReceivedMsg)
			{
				this.ReceivedMsg = ReceivedMsg;
			}

			public  Message ReceivedMessage
			{
				get { return ReceivedMsg; }
			}

		}

		public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);



		internal AsyncMessageWindow() { }

		protected virtual void OnMessageReceived(MessageReceivedEventArgs e)
		{
			// Null while no handler is attached, so messages then go straight to the base class.
			if (messageReceivedHandler != null)
			{
				messageReceivedHandler(this, e);
			}
		}

		protected override void WndProc(ref Message Message)
		{
			try
			{
				// Handlers run before base.WndProc, so they see each message ahead of default
				// processing; the field holds only the latest one.
				ReceivedMessage = new MessageReceivedEventArgs(ref Message);
				OnMessageReceived(ReceivedMessage);
				base.WndProc(ref Message);
			}
			catch(Exception)
			{
				throw;
			}
		}
	}
}

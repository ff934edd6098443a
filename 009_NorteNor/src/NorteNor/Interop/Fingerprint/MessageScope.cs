using System;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Fingerprint
{
	internal class MessageScope : IMessageScope
	{
		/// <summary> Initializes a new instance of the <see cref="MessageScope" /> class. </summary>
		/// <param name="messageView">The message view.</param>
		/// <exception cref="System.ArgumentNullException">messageView</exception>
		public MessageScope(LansaTo.MessageView messageView)
		{
			if (messageView == null)
			{
				throw new ArgumentNullException("messageView");
			}
			this.messageView = messageView;
			// The text, icon and buttons are read once here; later changes on the view are not
			// picked up.
			Message = messageView.MessageText;
			NorteNor.DP.Trace.Message("Message: " + Message);
			// The icon number is cast directly, so MessageType values have to match the view's
			// icon codes.
			this.MessageType = (MessageType)messageView.StatusIcon;
			this.MessageButtons = MessageButtons.None;
			if (messageView.IsYesVisible)
			{
				this.MessageButtons |= MessageButtons.Yes;
			}
			if (messageView.IsOKVisible)
			{
				this.MessageButtons |= MessageButtons.OK;
			}
			if (messageView.IsCancelVisible)
			{
				this.MessageButtons |= MessageButtons.Cancel;
			}
			if (messageView.IsNoVisible)
			{
				this.MessageButtons |= MessageButtons.No;
			}
		}

		/// <summary> Gets the message. </summary>
		/// <value> The message. </value>
		public string Message { get; private set; }

		/// <summary> Gets the type of the message. </summary>
		/// <value> The type of the message. </value>
		public MessageType MessageType { get; private set; }

		/// <summary> Gets the message buttons. </summary>
		/// <value> The message buttons. </value>
		public MessageButtons MessageButtons { get; private set; }

		/// <summary> Selects the specified button. </summary>
		/// <param name="button"> The button. </param>
		/// <exception cref="System.ArgumentOutOfRangeException"></exception>
		public void Select(MessageButtons button)
		{
			// Combined flags such as Yes|No fail this check, so only a single button can be
			// selected.
			if (!Enum.IsDefined(typeof(MessageButtons), button))
			{
				throw new ArgumentOutOfRangeException("button");
			}
			switch (button)
			{
				case MessageButtons.OK:
					messageView.OKClick();
					break;

				case MessageButtons.Cancel:
					messageView.CancelClick();
					break;

				case MessageButtons.Yes:
					messageView.YesClick();
					break;

				case MessageButtons.No:
					messageView.NoClick();
					break;

				// Reached by defined values without a click method, such as None.
				default:
					throw new ArgumentOutOfRangeException("button", button, "Value not supported.");
			}
		}

		private readonly LansaTo.MessageView messageView;
	}
}

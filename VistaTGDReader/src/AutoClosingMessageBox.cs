/*
 * Shows a standard message box and closes it on its own after a timeout, by having a one-shot
 * timer send a button command to the dialog window found by its caption. The constructor blocks
 * inside MessageBox.Show while the timer counts down on another thread, and the timer is disposed
 * as soon as the box returns.
 */
using System.Threading;

using System.Windows.Forms.Extensions;
using Utils;

namespace System.Windows.Forms
{
	public class AutoClosingMessageBox
	{
		readonly string caption;
		readonly DialogResult result;

		AutoClosingMessageBox(string text, string caption, int timeout, MessageBoxButtons buttons = MessageBoxButtons.OK, 
			MessageBoxIcon icon = MessageBoxIcon.Asterisk, DialogResult defaultResult = DialogResult.None)
		{
			this.caption = caption;
			// The preset result decides which button id the timer will press; if the user closes
			// the box first, the value returned by MessageBox.Show replaces it.
			result = buttons.ToDialogResult(defaultResult);
			// Due time is timeout milliseconds with period Infinite, so the callback runs at most
			// once.
			using (new System.Threading.Timer(OnTimerElapsed, result.ToDialogButtonId(buttons), timeout, Timeout.Infinite))
			{
				result = MessageBox.Show(text, caption, buttons, icon);
			}
		}

		void OnTimerElapsed(object state)
		{
			CloseMessageBoxWindow((int) state);
		}

		void CloseMessageBoxWindow(int dlgButtonId)
		{
			// The window is looked up by caption, so a null caption reaches here as the empty
			// string that Show substitutes.
			Win32Api.SendCommandToDlgButton(Win32Api.FindMessageBox(caption), dlgButtonId);
		}

		public static DialogResult Show(string text, string caption = null, int timeout = 1000, MessageBoxButtons buttons = MessageBoxButtons.OK, 
			MessageBoxIcon icon = MessageBoxIcon.Asterisk, DialogResult defaultResult = DialogResult.None) 
		{
			return new AutoClosingMessageBox(text, caption ?? string.Empty, timeout, buttons, icon, defaultResult).result;
		}
	}
}

using System.Linq;
using System.Windows.Forms;

namespace Utils
{
	// Windows Forms under Mono (X11) draws MessageBox as a Form of its own: the box is found among
	// the open forms by its caption, and its button is pressed on the box's own UI thread.
	public static class Win32Api
	{
		public static Form FindMessageBox(string caption)
		{
			// Null while no open form has this caption, so callers poll until the box appears.
			return Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == caption);
		}

		// dlgButtonId is a Win32 dialog id (IDOK 1, IDCANCEL 2 ... IDNO 7), the same numbers as DialogResult
		public static void SendCommandToDlgButton(Form messageBox, int dlgButtonId)
		{
			if (messageBox == null) { return; }
			// Returns at once; the button is pressed later, on the box's UI thread.
			messageBox.BeginInvoke((MethodInvoker)(() => PressDlgButton(messageBox, dlgButtonId)));
		}

		private static void PressDlgButton(Form messageBox, int dlgButtonId)
		{
			// As on Windows, an OK-only box answers IDCANCEL with OK
			var okOnly = messageBox.Controls.OfType<Button>().Count() == 1;
			messageBox.DialogResult = okOnly && dlgButtonId == (int)DialogResult.Cancel ? DialogResult.OK : (DialogResult)dlgButtonId;
		}
	}
}

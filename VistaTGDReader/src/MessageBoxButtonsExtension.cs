/*
 * Adds two extension methods for message box results. ToDialogResult works out the result for a
 * given button set: it keeps the passed default when that default is one of the set's other
 * buttons, and otherwise returns the set's fixed choice. ToDialogButtonId turns a result into its
 * integer id, but handles OK-only boxes differently.
 */
using System.Windows.Forms;

namespace System.Windows.Forms.Extensions
{
    internal static class MessageBoxButtonsExtension
    {
        /// <summary>
        /// For example, YesNoCancel with default Cancel returns Cancel, but with default Retry
        /// returns Yes. A default that belongs to another button set is replaced, except for button
        /// sets not listed here, which get it back unchanged.
        /// </summary>
        public static DialogResult ToDialogResult(this MessageBoxButtons buttons, DialogResult defaultResult)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    return DialogResult.OK;                // OK

                case MessageBoxButtons.OKCancel:
                    return defaultResult != DialogResult.Cancel    // Default, OK
                        ? DialogResult.OK
                        : defaultResult;

                case MessageBoxButtons.YesNo:
                    return defaultResult != DialogResult.No        // Default, Yes
                        ? DialogResult.Yes
                        : defaultResult;

                case MessageBoxButtons.YesNoCancel:
                    return defaultResult != DialogResult.No        // Default, Yes
                           && defaultResult != DialogResult.Cancel
                        ? DialogResult.Yes
                        : defaultResult;

                case MessageBoxButtons.RetryCancel:
                    return defaultResult != DialogResult.Retry      // Default, Cancel
                        ? DialogResult.Cancel
                        : defaultResult;

                case MessageBoxButtons.AbortRetryIgnore:
                    return defaultResult != DialogResult.Abort      // Default, Ignore
                           && defaultResult != DialogResult.Retry
                        ? DialogResult.Ignore
                        : defaultResult;

                default:
                    return defaultResult;
            }
        }

        /// <summary>
        /// An OK-only box always maps to the integer value of DialogResult.Cancel, whatever result
        /// is passed in.
        /// </summary>
        public static int ToDialogButtonId(this DialogResult result, MessageBoxButtons buttons)
        {
            return buttons == MessageBoxButtons.OK
                ? (int)DialogResult.Cancel
                : (int)result;
        }
    }
}

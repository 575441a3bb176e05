/*
 * xUnit tests that AutoClosingMessageBox.Show closes an untouched box after its timeout, returning
 * the default result, and that an icon widens the box.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Utils;
using Xunit;

namespace Tests
{
    public class AutoClosingMessageBoxTests
    {
        [Fact]
        public void BoxClosesByItselfWithTheDefaultResult()
        {
            var watch = Stopwatch.StartNew();
            Assert.Equal(DialogResult.OK, AutoClosingMessageBox.Show("text", "OK box", 1000));
            // The lower bound shows the box waited for its 1000 ms timeout; the upper bound leaves
            // slack for a slow machine.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 4000);

            Assert.Equal(DialogResult.No, AutoClosingMessageBox.Show("text", "YesNo box", 1000, MessageBoxButtons.YesNo, defaultResult: DialogResult.No));
            // With no defaultResult given, a YesNo box is expected to return Yes.
            Assert.Equal(DialogResult.Yes, AutoClosingMessageBox.Show("text", "YesNo box", 1000, MessageBoxButtons.YesNo));
        }

        [Fact]
        public void BoxShowsTheIconAskedFor()
        {
            // The icon stands beside the text and widens the box
            Func<MessageBoxIcon, int> width = icon =>
            {
                Form box = null;
                // Show blocks this thread until the box closes, so the box is found by caption on
                // a second thread. If none appears within 5 s, box stays null and reading Width
                // throws.
                var find = new Thread(() => SpinWait.SpinUntil(() => (box = Win32Api.FindMessageBox("Icon box")) != null, 5000));
                find.Start();
                AutoClosingMessageBox.Show("The file does not appear to be a TGD file.", "Icon box", 1000, MessageBoxButtons.OK, icon);
                find.Join();
                return box.Width;
            };
            Assert.True(width(MessageBoxIcon.Exclamation) > width(MessageBoxIcon.None));
        }
    }
}

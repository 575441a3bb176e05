using System.Diagnostics;
using System.Windows.Forms;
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
            Assert.InRange(watch.ElapsedMilliseconds, 900, 4000);

            Assert.Equal(DialogResult.No, AutoClosingMessageBox.Show("text", "YesNo box", 1000, MessageBoxButtons.YesNo, defaultResult: DialogResult.No));
            Assert.Equal(DialogResult.Yes, AutoClosingMessageBox.Show("text", "YesNo box", 1000, MessageBoxButtons.YesNo));
        }
    }
}

/*
 * Checks that the device reports each finished face operation to a window. The test sets the
 * device's Handle to a form and pumps that form's messages, then expects the messages 1001, 1002
 * and 1003 in that order.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using RalribexTest;
using Xunit;
using Device = LockDeviceForCSharp.LockDeviceForCSharp;

namespace LockDeviceForCSharp.Tests
{
    public class MessageTests
    {
        private class RecordingForm : Form
        {
            public readonly List<int> Messages = new List<int>();

            protected override void WndProc(ref Message m)
            {
                // Only the three completion messages are recorded; every other message passes on
                // unchanged.
                if (m.Msg >= 1001 && m.Msg <= 1003)
                {
                    Messages.Add(m.Msg);
                }
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// The stub's PostMessage runs WndProc through BeginInvoke on the form's thread, which is
        /// the test thread. Application.DoEvents must run those calls, or no message ever arrives.
        /// </summary>
        private static void Pump(RecordingForm form, int iMsg)
        {
            for (int i = 0; i < 300 && !form.Messages.Contains(iMsg); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void CompletionMessagesReachTheForm()
        {
            using (RecordingForm form = new RecordingForm())
            {
                Device device = FaceTests.WithCard("10201");
                device.Handle = form.Handle;
                device.PutfacePic("10201", FaceTests.Picture(1000));
                Pump(form, 1001);
                device.GetFacePic("10201");
                Pump(form, 1002);
                CHCNetSDK.CameraPicture = FaceTests.Picture(100);
                device.CaptureFacePic();
                Pump(form, 1003);
                // The expected order is upload (1001), then read (1002), then capture (1003),
                // because each Pump waits for one message before the next call.
                Assert.Equal(new[] { 1001, 1002, 1003 }, form.Messages);
            }
        }
    }
}

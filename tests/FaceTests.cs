/*
 * Tests face upload, face lookup and camera capture. Each outcome arrives on a stub thread after a
 * delay, so every test waits with WaitFor before asserting. Each test first issues its own card
 * through WithCard, because the stub accepts a face only for a card it holds. MessageTests reuses
 * WithCard and Picture.
 */
using System;
using System.IO;
using System.Threading;
using RalribexTest;
using Xunit;
using Device = LockDeviceForCSharp.LockDeviceForCSharp;

namespace LockDeviceForCSharp.Tests
{
    public class FaceTests
    {
        /// <summary>
        /// This polls for at most 300 × 10 ms, about 3 s, and does not fail on timeout; the asserts
        /// that follow report it.
        /// </summary>
        internal static void WaitFor(Func<bool> fDone)
        {
            for (int i = 0; i < 300 && !fDone(); i++)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Writes a temporary file of iLength zero bytes; the file is not deleted afterwards.
        /// </summary>
        internal static string Picture(int iLength)
        {
            string strPath = Path.GetTempFileName();
            File.WriteAllBytes(strPath, new byte[iLength]);
            return strPath;
        }

        internal static Device WithCard(string cardID)
        {
            Device device = CardTests.LoggedIn();
            Assert.True(device.SendCardInfoToDevice(cardID, "1234", "Dave", 1, DateTime.Now, DateTime.Now.AddYears(1)));
            return device;
        }

        [Fact]
        public void PutfacePicAnswers()
        {
            Device device = WithCard("10101");
            Assert.Equal("OK!", device.PutfacePic("10101", Picture(1000)));
            WaitFor(() => device.IsFaceOK || device.IsFilad);
            Assert.True(device.IsFaceOK);
            Assert.False(device.IsFilad);

            // Card 10102 was never issued, so the stub marks the reader status 2 and answers
            // FAILED. IsFaceOK is expected to be false again, so the earlier success must not
            // carry over.
            Assert.Equal("OK!", device.PutfacePic("10102", Picture(1000)));
            WaitFor(() => device.IsFaceOK || device.IsFilad);
            Assert.True(device.IsFilad);
            Assert.False(device.IsFaceOK);
        }

        [Fact]
        public void PutfacePicChecks()
        {
            Device device = WithCard("10111");
            Assert.Equal("The face picture does not exist!", device.PutfacePic("10111", "no-such-picture.jpg"));
            Assert.Equal("The face picture is 0k,please input another picture!", device.PutfacePic("10111", Picture(0)));
            // 200 × 1024 + 1 = 204801 bytes, one byte over the limit.
            Assert.Equal("The face picture is larger than 200k,please input another picture!", device.PutfacePic("10111", Picture(200 * 1024 + 1)));
            // 33 characters, one more than the 32 bytes of ACS_CARD_NO_LEN.
            Assert.Equal("card number length too long!", device.PutfacePic(new string('1', 33), Picture(1000)));
        }

        [Fact]
        public void GetFacePicFindsUploadedFace()
        {
            Device device = WithCard("10121");
            Assert.True(device.SendCardInfoToDevice("10122", "1234", "Erin", 2, DateTime.Now, DateTime.Now.AddYears(1)));
            device.PutfacePic("10121", Picture(1000));
            WaitFor(() => device.IsFaceOK || device.IsFilad);
            Assert.True(device.GetFacePic("10121"));
            // Card 10122 exists but has no face, so the stub's face lookup answers FAILED.
            Assert.False(device.GetFacePic("10122"));
        }

        [Fact]
        public void CaptureFacePicWritesCameraPicture()
        {
            Device device = CardTests.LoggedIn();
            byte[] byPicture = { 1, 2, 3, 4, 5 };
            CHCNetSDK.CameraPicture = Path.GetTempFileName();
            File.WriteAllBytes(CHCNetSDK.CameraPicture, byPicture);
            File.Delete("e:\\test_picture.jpg");
            device.CaptureFacePic();
            // The file can exist before it is fully written, so the wait also requires the full
            // length.
            WaitFor(() => File.Exists("e:\\test_picture.jpg") && File.ReadAllBytes("e:\\test_picture.jpg").Length == byPicture.Length);
            Assert.Equal(byPicture, File.ReadAllBytes("e:\\test_picture.jpg"));
        }
    }
}

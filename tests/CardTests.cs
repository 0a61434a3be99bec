using System;
using RalribexTest;
using Xunit;
using Device = LockDeviceForCSharp.LockDeviceForCSharp;

// The stand-in terminal is one device shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LockDeviceForCSharp.Tests
{
    public class CardTests
    {
        internal static Device LoggedIn()
        {
            Device device = new Device();
            Assert.True(device.Init());
            // Using the stub's own DevicePassword keeps this login working if that setting is
            // changed.
            Assert.True(device.Login("127.0.0.1", 8000, "admin", CHCNetSDK.DevicePassword));
            return device;
        }

        [Fact]
        public void LoginAndLoginOut()
        {
            Device device = LoggedIn();
            Assert.True(device.LoginOut());
        }

        [Fact]
        public void LoginFailures()
        {
            Device device = new Device();
            device.Init();
            Assert.False(device.Login("127.0.0.1", 8000, "admin", "wrong"));
            Assert.False(device.Login("127.0.0.2", 8000, "admin", CHCNetSDK.DevicePassword));
            // No login succeeded above, so the test expects that there is nothing to log out.
            Assert.False(device.LoginOut());
            try
            {
                // With password level 1 (default) or 3 (risky), Login is expected to return false.
                // LoginOut is still expected to return true, so a session stays open and must be
                // closed.
                foreach (byte byPasswordLevel in new byte[] { 1, 3 })
                {
                    CHCNetSDK.DevicePasswordLevel = byPasswordLevel;
                    Assert.False(device.Login("127.0.0.1", 8000, "admin", CHCNetSDK.DevicePassword));
                    Assert.True(device.LoginOut());
                }
            }
            finally
            {
                // DevicePasswordLevel is static and shared, so the finally block restores 2;
                // otherwise every later login would fail.
                CHCNetSDK.DevicePasswordLevel = 2;
            }
        }

        [Fact]
        public void IssuedCardIsFound()
        {
            Device device = LoggedIn();
            Assert.True(device.SendCardInfoToDevice("10001", "1234", "Alice", 10001, DateTime.Now, DateTime.Now.AddYears(1)));
            Assert.True(device.GetCardInfoFromDevice("10001"));
            Assert.False(device.GetCardInfoFromDevice("10002"));
        }

        [Fact]
        public void FixedCardIsFound()
        {
            Device device = LoggedIn();
            // The parameterless overload is expected to issue card 20000, the number looked up
            // next.
            Assert.True(device.SendCardInfoToDevice());
            Assert.True(device.GetCardInfoFromDevice("20000"));
        }

        [Fact]
        public void RemovedCardIsGone()
        {
            Device device = LoggedIn();
            device.SendCardInfoToDevice("10011", "1234", "Bob", 10011, DateTime.Now, DateTime.Now.AddYears(1));
            Assert.True(device.RemoveByCardID("10011", 10011));
            Assert.False(device.GetCardInfoFromDevice("10011"));
        }

        [Fact]
        public void RemoveByCardIDNeedsLogin()
        {
            Device device = LoggedIn();
            // Card 10021 is never issued here. The test only checks that a logged-in device gives
            // true and that a device which never logged in gives false.
            Assert.True(device.RemoveByCardID("10021"));
            Assert.False(new Device().RemoveByCardID("10021"));
        }

        [Fact]
        public void NoCardReadAfterLoginOut()
        {
            Device device = LoggedIn();
            device.SendCardInfoToDevice("10031", "1234", "Carol", 10031, DateTime.Now, DateTime.Now.AddYears(1));
            Assert.True(device.LoginOut());
            // The terminal still holds card 10031, but the stub refuses to start a remote-config
            // session for a user that has logged out, so the lookup is expected to fail.
            Assert.False(device.GetCardInfoFromDevice("10031"));
        }
    }
}

/*
 * Runs one card and face session against a terminal, step by step, and prints each call's result.
 * Init and Login come first, because the card and face calls depend on the login. The card is
 * issued before its face is uploaded, and it is removed at the end, so the last lookup shows
 * whether the removal took effect.
 */
using System;
using System.IO;
using System.Threading;
using RalribexTest;
using Device = LockDeviceForCSharp.LockDeviceForCSharp;

namespace Example
{
    /// <summary>
    /// Issues a card, reads it back, uploads, reads and captures a face picture, removes the card
    /// and reads it again.
    /// Arguments: ip port user password cardNo name picturePath
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Device device = new Device();
            Console.WriteLine("Init: {0}", device.Init());
            Console.WriteLine("Login: {0}", device.Login(args[0], int.Parse(args[1]), args[2], args[3]));
            // Issues card args[4] with an empty password, employee number 1 and the name args[5],
            // valid from now for one year.
            Console.WriteLine("SendCardInfoToDevice: {0}", device.SendCardInfoToDevice(args[4], "", args[5], 1, DateTime.Now, DateTime.Now.AddYears(1)));
            Console.WriteLine("GetCardInfoFromDevice: {0}", device.GetCardInfoFromDevice(args[4]));

            Console.WriteLine("PutfacePic: {0}", device.PutfacePic(args[4], args[6]));
            // The upload's outcome arrives later through the two flags, so this loop polls them
            // for at most 300 × 10 ms, about 3 s.
            for (int i = 0; i < 300 && !device.IsFaceOK && !device.IsFilad; i++)
            {
                Thread.Sleep(10);
            }
            Console.WriteLine("IsFaceOK: {0}", device.IsFaceOK);
            Console.WriteLine("GetFacePic: {0}", device.GetFacePic(args[4]));

            CHCNetSDK.CameraPicture = args[6];
            // Deleting the old capture first means the existence poll below can only succeed on a
            // fresh write.
            File.Delete("e:\\test_picture.jpg");
            device.CaptureFacePic();
            for (int i = 0; i < 300 && !File.Exists("e:\\test_picture.jpg"); i++)
            {
                Thread.Sleep(10);
            }
            // File.Exists can turn true before writing ends, so this extra wait lets the length
            // read see the whole file.
            Thread.Sleep(100);
            Console.WriteLine("Captured picture: {0} bytes", File.Exists("e:\\test_picture.jpg") ? new FileInfo("e:\\test_picture.jpg").Length : 0);

            Console.WriteLine("RemoveByCardID: {0}", device.RemoveByCardID(args[4], 1));
            Console.WriteLine("GetCardInfoFromDevice: {0}", device.GetCardInfoFromDevice(args[4]));
            Console.WriteLine("LoginOut: {0}", device.LoginOut());
        }
    }
}

using System;
using Device = LockDeviceForCSharp.LockDeviceForCSharp;

namespace Example
{
    /// <summary>
    /// Issues a card, reads it back, removes it and reads it again.
    /// Arguments: ip port user password cardNo name
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Device device = new Device();
            Console.WriteLine("Init: {0}", device.Init());
            Console.WriteLine("Login: {0}", device.Login(args[0], int.Parse(args[1]), args[2], args[3]));
            Console.WriteLine("SendCardInfoToDevice: {0}", device.SendCardInfoToDevice(args[4], "", args[5], 1, DateTime.Now, DateTime.Now.AddYears(1)));
            Console.WriteLine("GetCardInfoFromDevice: {0}", device.GetCardInfoFromDevice(args[4]));
            Console.WriteLine("RemoveByCardID: {0}", device.RemoveByCardID(args[4], 1));
            Console.WriteLine("GetCardInfoFromDevice: {0}", device.GetCardInfoFromDevice(args[4]));
            Console.WriteLine("LoginOut: {0}", device.LoginOut());
        }
    }
}

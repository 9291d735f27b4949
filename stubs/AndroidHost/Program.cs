// The start on the stand-in device: does what Android does to start the app, and no more. It creates the
// application object and the activity, runs the activity's OnCreate on the main loop and keeps that loop running
// until the input ends. What the app shows is written to the output.
using System;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using LanveTro.App.Droid;

namespace AndroidHost
{
    public static class Program
    {
        /// <summary>
        /// Prepares a new main loop and queues the start of the app on it; the caller runs the loop.
        /// </summary>
        public static MainActivity Launch()
        {
            Looper.PrepareMainLooper();
            var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            var activity = new MainActivity();
            Looper.MainLooper.Post(() => new Instrumentation().CallActivityOnCreate(activity, null));
            return activity;
        }

        public static void Main()
        {
            Launch();
            var looper = Looper.MainLooper;
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                looper.Quit();
            }) { IsBackground = true }.Start();
            Looper.Loop();
        }
    }
}

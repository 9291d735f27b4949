using System;
using Android.App;
using Android.Runtime;

namespace LanveTro.App.Droid
{
    /// <summary>
    /// The application object Android creates before the activity; Config casts Application.Context to it.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }
}

using System;
using System.Windows;

namespace Dashboard
{
    public partial class App : Application
    {
        /// <summary>
        /// Lives as long as the App and is disposed in Application_Exit.
        /// </summary>
        Keyboard.KeyboardListener KListener = new Keyboard.KeyboardListener();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            KListener.KeyDown += new Keyboard.RawKeyEventHandler(KListener_KeyDown);
        }

        public enum Keys
        {
            Left     = 0x25,  // Left arrow
            Up       = 0x26,  // Up arrow
            Right    = 0x27,  // Right arrow
            Down     = 0x28,  // Down arrow
            Control  = 0x11,
            Space    = 0x20,  // Space bar
            Shift    = 0x10,
            c        =  0x43
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int keyCode);

        public static bool IsKeyDown(App.Keys k)
        {
            // The high bit (0x8000 = 32768) of GetAsyncKeyState is set while the key is physically
            // down.
            return (GetAsyncKeyState((int)k) & 32768) != 0;
        }

        private void KListener_KeyDown(object sender, Keyboard.RawKeyEventArgs args)
        {
            // The physical state of all three keys is checked on every key down, so the shortcut
            // fires whichever of Ctrl, Shift or C is pressed last.
            if ((IsKeyDown(Keys.Control) && (IsKeyDown(Keys.Shift)) && (IsKeyDown(Keys.c))))
            {
                // The key handler returns at once. The paste itself runs on the UI thread at Input
                // priority through Dispatcher.Invoke.
                var t = new System.Threading.Thread(() =>
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                    {
                        MainWindow.Activate();
                        // Assumes the application's main window is a _MyDashboard.
                        _MyDashboard _mydashboard = System.Windows.Application.Current.MainWindow as _MyDashboard;
                        
                        //Perform all `C` operations
                        _mydashboard.pastecontent();
                    }));
                });

                t.Priority = System.Threading.ThreadPriority.Highest;
                t.Start();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            KListener.Dispose();
        }        
    }
}

using System;
using System.Threading;

using Dravovex.Common;
using Dravovex.DataProcess;

namespace Dravovex.Monitor
{
    /// <summary>
    /// The monitor service: keeps the user's file and application accesses in
    /// TimelineRemoteStorage and serves them over IPC to the timeline app. One runs per user.
    /// </summary>
    public static class Program
    {
        private static TimelineRemoteStorage storage;
        private static AccessRecorder recorder;
        private static bool hasEnded;

        // Main is not STAThread: SystemEvents then runs its hidden window on a thread of its own,
        // so SessionEnded comes while the main thread runs the recorder's message loop.
        static void Main()
        {
            bool bFirstStart;
            // The named mutex is held for as long as the monitor runs; a second start by the
            // same user exits at once.
            using (Mutex localMutex = new Mutex(true, "SOLVIMEX.ReelTime.Monitor." + Environment.UserName, out bFirstStart))
            {
                if (!bFirstStart)
                {
                    return;
                }

                Logger.Init();

                storage = TimelineRemoteStorage.CreateInstance();
                storage.LoadStoredData();

                // Without its IPC server nobody can reach the monitor (or another one already
                // serves this user), so it ends and a later request may start it again.
                if (!storage.InitializeIPC())
                {
                    return;
                }

                recorder = new AccessRecorder(storage);
                AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
                Microsoft.Win32.SystemEvents.SessionEnded += new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);

                recorder.Run();
                End();

                Microsoft.Win32.SystemEvents.SessionEnded -= new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);
            }
        }

        /// <summary>
        /// Saves the data and closes the IPC server, once, then ends the recorder's loop, so that
        /// Main returns. Each end handler calls it itself, because the process may not live on
        /// after the handler. The lock keeps the recorder's additions out of the save.
        /// </summary>
        private static void End()
        {
            lock (storage)
            {
                if (!hasEnded)
                {
                    hasEnded = true;
                    storage.Save();
                    storage.UninitializeIPC();
                }
            }
            recorder.Quit();
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            End();
        }

        private static void SystemEvents_SessionEnded(object sender, Microsoft.Win32.SessionEndedEventArgs e)
        {
            End();
        }
    }
}

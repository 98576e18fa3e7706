/*
 * Callback object the monitor server holds over remoting to report new MRU entries and to ask for
 * a UI refresh. Each call arrives on a remoting thread and is passed synchronously to the WPF
 * dispatcher. As a result, the collections and the main window are only changed on the UI thread,
 * and the server's call waits until that work is done.
 */
using System;

using Dravovex.Timeline.UICommon;
using Dravovex.DataProcess;
using Dravovex.Common;

namespace Dravovex.Timeline
{
    public class RemoteEventProxy : MarshalByRefObject, IRemoteEventProxy
    {
        MRUDataBinder target;
        public RemoteEventProxy(MRUDataBinder target)
        {
            this.target = target;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remoted object alive until the application domain ends,
            // instead of letting it expire while the server still holds it.
            return null;
        }

        #region IRemoteEventProxy 成员

        /// <summary>
        /// App MRU 增加了新条目的通知
        /// </summary>
        /// <param name="AppPath"></param>
        public void MRUAppAdded(string AppPath)
        {
            System.Windows.Application.Current.Dispatcher.Invoke
                (System.Windows.Threading.DispatcherPriority.Normal, 
                new System.Threading.ThreadStart( () =>
            {
                target.MRULocalAppCollection.AddEntity(AppPath, true);
            }));
        }


        /// <summary>
        /// File MRU 增加新条目的通知
        /// </summary>
        /// <param name="FilePath"></param>
        public void MRUFileAdded(string FilePath)
        {
            System.Windows.Application.Current.Dispatcher.Invoke
                (System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                {
                        target.MRULocalFileCollection.AddEntity(FilePath, false);
                }));
        }

        /// <summary>
        /// IPC Server通知本地刷新UI
        /// </summary>
        public void RefreshContent()
        {
            System.Windows.Application.Current.Dispatcher.Invoke
                 (System.Windows.Threading.DispatcherPriority.Normal,
                 new System.Threading.ThreadStart(() =>
                 {
                     // Does nothing when the main window is not a TimelineMainWin.
                     TimelineMainWin window = System.Windows.Application.Current.MainWindow as TimelineMainWin;
                     if (null != window)
                     {
                         window.RefreshContent();
                     }
                 }));
        }

        #endregion
    }
}

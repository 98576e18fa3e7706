/*
 * Produces preview bitmaps for timeline items and recent-file entries on a dedicated thread that
 * hosts a hidden, off-screen window. BeginExtract queues a request and calls EnableExtracting,
 * which on first use starts that thread and records the main window's dispatcher; every call sets
 * the event that lets the worker loop run. For each request the worker dequeues on the main UI
 * thread, renders the file into the hidden window on the extractor thread, and returns the frozen
 * bitmap to the main UI thread to set on the item and save through ImageStorage. When both queues
 * are empty the event is reset and the worker waits.
 */
#region using
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dravovex.Common;
using Dravovex.DataProcess;
#endregion

namespace Dravovex.Timeline.UICommon
{
    public class DynaPreviewContentExtractor : Window
    {
        /// <summary>
        /// Manual-reset and initially signalled: WaitOne passes freely until the worker resets it
        /// after draining both queues, and EnableExtracting sets it again when work is queued.
        /// </summary>
        private static EventWaitHandle EvtEnableExtractingContent = new EventWaitHandle(true, EventResetMode.ManualReset);
        /// <summary>
        /// Pending TimelineItem requests, taken from the end, so the most recently queued item is
        /// handled first.
        /// </summary>
        private static ArrayList itemList = new ArrayList();
        /// <summary>
        /// Pending MRUEntity requests, also taken from the end; these are served before any entry
        /// in itemList.
        /// </summary>
        private static ArrayList entityList = new ArrayList();
        private static ArrayList m_extensionList = new ArrayList();
        private BackgroundWorker BKExtractor = new BackgroundWorker();
        private static DynaPreviewContentExtractor instance;
        private IntPtr Handle;
        private static Thread extractorThread;
        private static bool isInitialized = false;
        /// <summary>
        /// Captured on the first EnableExtracting call; every queue read and every result handoff
        /// goes through it.
        /// </summary>
        private static Dispatcher UIDispatcher;
        private DynaPreviewContentExtractor()
        {
            ShowActivated = false;
            ShowInTaskbar = false;
            AllowsTransparency = true;
            ClipToBounds = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            this.SourceInitialized += new EventHandler(Instance_SourceInitialized);
            this.Loaded += new RoutedEventHandler(Instance_Loaded);
        }

        [STAThread]
        private static void ExtractorThread_Run()
        {
            // Runs on the STA thread started by EnableExtracting. Placing the window at
            // -3000,-3000 keeps it out of view, and its 800x600 size is the area GetPreviewContent
            // renders into and captures.
            instance = new DynaPreviewContentExtractor();
            instance.Width = 800;
            instance.Height = 600;

            instance.Left = -3000;
            instance.Top = -3000;

            instance.ShowActivated = false;
            try
            {
                instance.Show();
                // Pumps this thread's message loop; the Loaded handler starts the worker from
                // inside it. Exceptions from Show or the loop are logged and the thread ends.
                System.Windows.Threading.Dispatcher.Run();
            }
            catch (Exception Ex)
            {
                Logger.WriteException(Ex);
            }
        }

        private void Instance_Loaded(object sender, RoutedEventArgs e)
        {
            // Started only after load, so SourceInitialized has already set Handle before any
            // preview is attempted.
            BKExtractor.DoWork += new DoWorkEventHandler(BKExtractor_DoWork);
            BKExtractor.WorkerSupportsCancellation = true;
            BKExtractor.RunWorkerAsync();
        }

        private void BKExtractor_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread and, for each request, moves between three threads:
            // main UI thread to dequeue, extractor thread to render, main UI thread to publish.
            while (!BKExtractor.CancellationPending)
            {
                EvtEnableExtractingContent.WaitOne();
                String fullPath = String.Empty;
                TimelineItem item = null;
                MRUEntity entity = null;

                // Items are examined only when no entity was taken. An item that no longer needs
                // extraction, or whose entity is not a data context child of the items panel, is
                // dropped and the search continues. Example: itemList [A, B] where B is flagged
                // done: B is discarded, then A is taken if it qualifies.
                UIDispatcher.Invoke(new ThreadStart(() =>
                {
                    if (entityList.Count != 0)
                    {
                        entity = entityList[entityList.Count - 1] as MRUEntity;
                        entityList.RemoveAt(entityList.Count - 1);
                        fullPath = entity.FullPath;
                    }

                    TimelineMainWin win = Application.Current.MainWindow as TimelineMainWin;
                    if ((win != null) && (win.timelineBoard != null) && (win.timelineBoard.ItemsPanel != null))
                    {
                        while (String.IsNullOrEmpty(fullPath) && (itemList.Count != 0))
                        {
                            item = itemList[itemList.Count - 1] as TimelineItem;
                            itemList.RemoveAt(itemList.Count - 1);
                            if (item.NeedExtract && win.timelineBoard.ItemsPanel.IsChildDataContext(item.Entity))
                            {
                                fullPath = item.Entity.FullPath;
                                entity = item.Entity;
                            }
                        }
                    }

                }));

                // The window's own dispatcher owns Handle, so the preview must be driven from
                // here.
                Dispatcher.Invoke(new ThreadStart(() =>
                {
                    // When neither queue yielded a request this pass does nothing and falls
                    // through to the empty check.
                    if (entity != null && !String.IsNullOrEmpty(fullPath))
                    {
                        #region
                        BitmapSource extractedContent = null;

                        // For entities on removable media a 256x256 thumbnail from the entity is
                        // tried first on the main UI thread; the window capture runs only when
                        // that returns null.
                        UIDispatcher.Invoke(new ThreadStart(() =>
                        {
                            if (entity.IsInRemoveableMedia)
                            {
                                extractedContent = entity.ExtractThumbnail(256, 256);

                                if ((null != extractedContent) && (!extractedContent.IsFrozen))
                                    extractedContent.Freeze();
                            }
                        }));

                        if (extractedContent == null)
                        {
                            extractedContent = instance.GetPreviewContent(fullPath);
                        }

                        // Freezing lets the bitmap created on the extractor thread be read from
                        // the main UI thread.
                        if ((extractedContent != null) && (!extractedContent.IsFrozen))
                            extractedContent.Freeze();

                        UIDispatcher.Invoke(new ThreadStart(() =>
                        {
                            if (extractedContent != null)
                            {
                                if (item != null)
                                {
                                    item.DefaultImage = extractedContent;
                                }

                                ImageStorage.SaveFileContent(entity, extractedContent);
                            }
                            // Cleared even when no bitmap was produced, so the worker skips this
                            // item unless BeginExtract queues it again.
                            if (item != null)
                                item.NeedExtract = false;
                        }));
                        #endregion
                    }
                }));

                UIDispatcher.Invoke(new ThreadStart(() =>
                {
                    // Blocks only once both queues are empty.
                    if (itemList.Count == 0 && entityList.Count == 0)
                    {
                        // Once reset, the next WaitOne blocks until EnableExtracting sets the
                        // event.
                        EvtEnableExtractingContent.Reset();
                    }

                }));
            }
        }

        private void Instance_SourceInitialized(object sender, EventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Handle is the target of StartPreview and of the capture in GetPreviewContent.
            instance.Handle = helper.Handle;
            APIHelper.SetWinAsToolWin(instance.Handle);
        }

        public static void ClearWaitQueue()
        {
            // The event is left alone; the worker finds both queues empty on its next pass and
            // resets it.
            itemList.Clear();
            entityList.Clear();
        }

        public static void BeginExtract(TimelineItem item)
        {
            // Requests whose lowercased extension is in m_extensionList are ignored; accepted
            // items are flagged NeedExtract so the worker does not discard them.
            if (!m_extensionList.Contains(item.Entity.FileExt.ToLower()))
            {
                item.NeedExtract = true;
                itemList.Add(item);
                EnableExtracting();
            }
        }

        public static void BeginExtract(MRUEntity entity)
        {
            if (!m_extensionList.Contains(entity.FileExt.ToLower()))
            {
                entityList.Add(entity);
                EnableExtracting();
            }
        }

        private static bool EnableExtracting()
        {
            // Application.Current.MainWindow must be set before the first call. The thread is STA
            // because it hosts a WPF window, and background so it does not keep the process alive.
            if (!isInitialized)
            {
                UIDispatcher = Application.Current.MainWindow.Dispatcher;
                extractorThread = new Thread(new ThreadStart(ExtractorThread_Run));
                extractorThread.SetApartmentState(ApartmentState.STA);
                extractorThread.Priority = ThreadPriority.AboveNormal;
                extractorThread.IsBackground = true;
                extractorThread.Start();
                isInitialized = true;
            }
            return EvtEnableExtractingContent.Set();
        }

        private BitmapSource GetPreviewContent(string strFilePath)
        {
            // Returns null when StartPreview does not report OK or the capture yields no bitmap;
            // EndPreview runs in every case.
            BitmapSource source = null;
            int nResult = 0;

            APIHelper.EraseWin(Handle);
            RECT rc = new RECT(new Rect(0, 0, Width, Height));

            nResult = TimelinePreviewer.StartPreview(Handle, strFilePath, ref rc);
            if (nResult == (int)TimelinePreviewer.PreviewerErrorCode.OK)
            {
                APIHelper.RedrawWindow(Handle);
                Thread.Sleep(500);

                System.Drawing.Bitmap capturedWin = APIHelper.WindowBlt(Handle, new Rect(0, 0, this.Width, this.Height));
                if (capturedWin != null)
                {
                    // The capture is turned into an HBITMAP on a black background and wrapped as a
                    // BitmapSource, after which the HBITMAP and the capture are released.
                    IntPtr hBitmap = capturedWin.GetHbitmap(System.Drawing.Color.Black);
                    source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                         BitmapSizeOptions.FromEmptyOptions());
                    APIHelper.DeleteHBitmap(hBitmap);
                    capturedWin.Dispose();
                }
            }

            TimelinePreviewer.EndPreview();

            return source;
        }
    }
}

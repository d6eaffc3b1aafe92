/*
 * Watches a single file path and hands each create or change event for it to a callback on a
 * window's UI thread. The constructor points a FileSystemWatcher at the file's directory, with the
 * file name as filter. Start turns event raising on. Stop turns it off, disposes the watcher and
 * drops it, after which Start returns false, so an instance serves one start–stop cycle.
 */
using System;
using System.IO;
using System.Windows;

namespace Garmerel.AvxPrintLooker
{
	/// <summary>
	/// ファイル監視スレッドクラス
	/// </summary>
    public class LookerFileClass
    {
        #region 定数定義
        /// <summary>
        /// Signature of the subscriber, which receives the watcher's event arguments including
        /// FullPath.
        /// </summary>
        public delegate void CallBackToUIThread(System.IO.FileSystemEventArgs e);

        #endregion

        #region 変数定義
        private FileSystemWatcher m_watcher = null;         // ファイルシステム監視
        /// <summary>
        /// Must be a WPF Window, because its Dispatcher is used to run subscribers on the UI
        /// thread.
        /// </summary>
        private object m_masterWindow = null;               // メッセージフックウインドウ
        #endregion

        public event CallBackToUIThread OnFileChangedEvent;

        /// <summary>
		/// コンストラクタ
		/// 		ファイルシステムの監視設定を行う
		/// </summary>
		public LookerFileClass(object PassedWindow, string strFilePathName)
		{
			m_masterWindow = PassedWindow;

			// ファイルシステムをセットアップ
			m_watcher = new FileSystemWatcher();
			// The FileSystemWatcher.Path setter throws when the directory does not exist, so
			// construction can fail and callers must catch it.
			m_watcher.Path = Path.GetDirectoryName(strFilePathName);
			m_watcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size
				| NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime
				| NotifyFilters.Security
				;

			// ファイルフィルタは通常ファイル
			m_watcher.Filter = Path.GetFileName(strFilePathName);

			// コールバックイベント
			m_watcher.Changed += this.OnChanged;
			m_watcher.Created += this.OnChanged;
		}

		/// <summary>
		/// 変更イベント発生時処理
		/// 		親のウインドウのDispatcherへ変更起因処理を返す
		/// </summary>
		/// <param name="source">イベント発生起因オブジェクト</param>
		/// <param name="e">イベント発生ファイル情報</param>
		private void OnChanged(object source, System.IO.FileSystemEventArgs e)
		{
			// The watcher raises events on a worker thread; BeginInvoke queues the subscribers
			// onto the window's thread without waiting, so the Changed and Created events for one
			// write arrive as separate calls.
			Object[] objs = new Object[] { e };
			(m_masterWindow as Window).Dispatcher.BeginInvoke(OnFileChangedEvent, objs);
		}

		/// <summary>
		/// スレッドの起動
		/// </summary>
		/// <returns>成功=true、失敗=false</returns>
		public bool Start()
		{
		    bool bRet = false;
		            
            if (m_watcher != null)
            {
                try
                {
                    // Enabling can throw, and that is caught below and reported as false.
                    m_watcher.EnableRaisingEvents = true;
                    bRet = true;
                }
                catch (Exception ex)
                {
                    // The folder cannot be watched, e.g. it was removed or access is denied.
                    Garmerel.AvxPrintService.Log.LogWrite(ex.ToString());
                }
            }
            
			return bRet;
		}

		/// <summary>
		/// スレッドの終了
		/// </summary>
		/// <returns>成功=true、失敗=false</returns>
		public bool Stop()
		{
            bool bRet = false;

            if (m_watcher != null)
            {
                m_watcher.EnableRaisingEvents = false;
                m_watcher.Dispose();
                m_watcher = null;
                bRet = true;
            }
		    
		    return bRet;
		}
        
    }	// Class LookerFileClass
}	// Namespace

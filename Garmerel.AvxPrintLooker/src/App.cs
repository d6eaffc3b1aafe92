/*
 * Keeps the application to one running instance and installs a process-wide first-chance exception
 * logger. The constructor wires Startup and Exit. Startup tries to take a named mutex without
 * waiting. If another process holds it, Startup offers to end that process and shuts this one
 * down. The static mutex stays non-null only when this instance owns it, and Exit checks that
 * before releasing it.
 */
using System;
using System.Threading;
using System.Windows;

using System.Runtime.ExceptionServices;

namespace Garmerel.AvxPrintLooker
{
	public partial class App
	{
        #region 変数定義
        /// <summary>
        /// Shared by Startup and Exit, and held for the whole process lifetime so the name stays
        /// taken.
        /// </summary>
        private static System.Threading.Mutex mutex = null;
        #endregion

        #region 開始終了部
        /// <summary>
        /// コンストラクタ
        /// </summary>
        private App()
		{
			// 該当イベントハンドラを設定する
			this.Startup += new StartupEventHandler(this.Application_Startup);
			this.Exit += new ExitEventHandler(this.Application_Exit);
		}

        /// <summary>
        /// 起動時処理
        /// 		起動前重複起動チェック
        /// </summary>
        /// <param name="sender">イベント元インスタンス</param>
        /// <param name="e">イベント引数</param>
        private void Application_Startup(object sender, StartupEventArgs e)
		{
			mutex = new System.Threading.Mutex(false, "Garmerel.AvxPrintLooker");
			// A zero timeout returns at once; false means another process already owns the mutex.
			if (mutex.WaitOne(0, false) == false) {
				if (System.Windows.MessageBox.Show("「Garmerel.AvxPrintLooker」はすでに起動しています\n"
				                                   + "すでに起動しているタスクを停止しますか？",
				                                   "Garmerel.AvxPrintLooker 起動エラー",
				                                   System.Windows.MessageBoxButton.YesNo,
				                                   System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes) {
					
					// 存在するはずのプロセスを殺す
					Garmerel.AvxPrintService.TaskKill.KillByName("Garmerel.AvxPrintLooker.exe");
				}
				// Clearing the field makes Application_Exit skip ReleaseMutex, which throws for a
				// mutex this process never acquired.
				mutex.Close();
				mutex = null;
				this.Shutdown();
			}
            
            System.AppDomain.CurrentDomain.FirstChanceException += this.FirstChanceExHandler;
		}
        private void FirstChanceExHandler(object sender, FirstChanceExceptionEventArgs e)
        {
            try
            {
                // The handler detaches itself first, so exceptions raised inside it, including the
                // one it throws and catches itself, do not re-enter it; the finally block
                // reattaches it whatever happens.
                System.AppDomain.CurrentDomain.FirstChanceException -= new EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs>(FirstChanceExHandler);
                System.Console.WriteLine(
                        "**********FirstChanceException event raised in {0}: {1}***********",
                        System.AppDomain.CurrentDomain.FriendlyName,
                        e.Exception.Message
                    );                throw new System.Exception("想定していない例外");
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.AppDomain.CurrentDomain.FirstChanceException += new EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs>(FirstChanceExHandler);
            }
        }
        
        /// <summary>
        /// 終了時処理
        /// </summary>
        /// <param name="sender">イベント元インスタンス</param>
        /// <param name="e">イベント引数</param>
        private void Application_Exit(object sender, ExitEventArgs e)
		{
			if (mutex != null) {
				mutex.ReleaseMutex();
				mutex.Close();
			}
		}
        #endregion
	}	// Application class
}	// namespace

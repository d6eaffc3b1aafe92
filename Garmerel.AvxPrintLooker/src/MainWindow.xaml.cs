/*
 * Runs a mostly hidden window that talks over a duplex named pipe to another process, watches a
 * printer port file and moves each file written there into a spool folder. Once the window handle
 * exists, the window creates the pipe channel and sends INIT. The reply sets the two paths,
 * creates the spool folder and starts a LookerFileClass. Each detected file is moved under a
 * timestamp name and announced with ADDNEW. Other incoming commands reposition and show the
 * window, reconcile edited paths, or quit. QUIT, a closed or faulted channel, or a failed first
 * send ends the process by shutting down the Dispatcher, since closing the window only hides it.
 */
using System;
using System.ServiceModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Garmerel.AvxPrintService;

namespace Garmerel.AvxPrintLooker
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		#region 定数・変数定義
		/// <summary>
		/// Null whenever watching is off; LookStart and LookStop test it to decide whether to act.
		/// </summary>
		private LookerFileClass m_watcher = null;     // ファイル監視スレッドクラス
		/// <summary>
		/// Limits the button and focus setup in Window_Activated to the first activation.
		/// </summary>
		private bool m_b1stActivated = false;         // Windows Activation が最初か

        /// <summary>
        /// Set by the constructor to the latest instance and read through GetMainWindow.
        /// </summary>
        private static Window m_mainWindow = null;

        // フックオブジェクト
        private System.ServiceModel.DuplexChannelFactory<IDataSender> m_pipeFactory = null;
        /// <summary>
        /// Created from m_pipeFactory in SourceInitialized and set to null when the channel closes
        /// or the first send fails; SendCommand tests it, while other senders call it directly.
        /// </summary>
        private IDataSender m_pipeProxy = null;

        public static Window GetMainWindow()
        {
            // Throws until a MainWindow has been constructed.
            if (null == m_mainWindow)
            {
                throw new System.Exception("GetMainWindow");
            }
            
            return m_mainWindow;
        }
        #endregion
        
		#region 初期化
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MainWindow()
		{
			m_mainWindow = this;
			
			this.InitializeComponent();

			// DispatcherのShutdown直前処理
			this.Dispatcher.ShutdownStarted += new EventHandler
				(
					(s, e) =>
					{
						// 監視を停止
						if (m_watcher != null)
						{
							// Stopping here keeps the watcher from queueing file events onto a
							// dispatcher that is shutting down.
							m_watcher.Stop();
							m_watcher = null;
						}
					}
				);

			// ウインドウ表示後に印刷フック接続を実施
			// (System.ServiceModel.Net.NamedPipeTransportFacory.CreateClient が
			//  Dispatcher処理を行っているため、送信側にメッセージを返せない)
			this.SourceInitialized += new EventHandler((o, e) =>
				{
					// エラーが発生したときは、非表示状態でメッセージ処理が
					// 行われるため、リソースリークは発生しない
					m_pipeFactory = Helper.CreatePipeFactory
						(
							(Parameters pm) =>
							{
								// Handles each Parameters object the other side sends; Command
								// selects the action.
								switch (pm.Command)
								{
									case Parameters.ECommand.INIT:
										txtFilePathName.Text = pm.FilePathName;
										txtDataPathName.Text = pm.DataPathName;
                                        // Empty paths in the reply fall back to defaults:
                                        // C:\prt001.prn for the port file and AvxPrintData on the
                                        // desktop for the spool folder.
                                        if (txtFilePathName.Text.Length == 0)
                                        {
                                            txtFilePathName.Text = @"C:\prt001.prn";
                                        }
										if (txtDataPathName.Text.Length == 0)
										{
											txtDataPathName.Text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\AvxPrintData";
										}

										// スプールフォルダ名が存在しないときは、作成する
										if (!System.IO.Directory.Exists(txtDataPathName.Text))
										{
											// CreateDirectory also creates any missing parent
											// folders.
											System.IO.Directory.CreateDirectory(txtDataPathName.Text);
										}
									
										// 画面表示を制御する
										WindowState = System.Windows.WindowState.Normal;
										// Normal is set first, so the window is not minimized when
										// it is shown later; it stays hidden while watching runs.
										this.Visibility = Visibility.Hidden;

										// 監視開始
										LookStart();
										break;
									case Parameters.ECommand.WINDOWPOSITION:
										// Collects the names of the fields whose received value
										// differs from the screen. If only the data path differs,
										// the text names the spool folder alone; if both differ,
										// the two names are joined with a Japanese comma. If
										// nothing differs, no dialog appears.
										string strMsg = "";
										if (pm.FilePathName != txtFilePathName.Text)
										{
											strMsg = "印刷ポートファイル名";
										}
										if (pm.DataPathName != txtDataPathName.Text)
										{
											if (strMsg.Length > 0)
											{
												strMsg += "、";
											}
											strMsg += "スプールファイル保存フォルダ名";
										}
										if (strMsg.Length > 0)
										{
											if (System.Windows.MessageBox.Show
												(
													strMsg + "を変更しますか？", 
													"更新確認",
													System.Windows.MessageBoxButton.YesNo,
													System.Windows.MessageBoxImage.Question
												) == MessageBoxResult.Yes)
											{
												// 画面データを送信する
												Parameters pmTmp = new Parameters();
												// Yes keeps the screen values and sends them back as
												// FILEPARAM.
												pmTmp.Command = Parameters.ECommand.FILEPARAM;
												pmTmp.FilePathName = txtFilePathName.Text;
												pmTmp.DataPathName = txtDataPathName.Text;
												m_pipeProxy.SendData(pmTmp);
											}
											else
											{
												// 受信したファイル情報を表示する
												txtFilePathName.Text = pm.FilePathName;
												// No discards the edits by showing the received
												// values again.
												txtDataPathName.Text = pm.DataPathName;
											}
										}
										break;
									case Parameters.ECommand.ACTIVATE:
										// 表示情報を更新する
										this.Opacity = 1.0;

										// 表示位置をスタブに合わせる
										this.Left = pm.Left;
										// The position comes from the other process, so the window
										// opens where that process asks.
										this.Top = pm.Top;

										// 最前面へ表示する
										this.Visibility = Visibility.Visible;
                                        
										// ウインドウサイズを調整するため、2回処理する
										SizeToContent = SizeToContent.Manual;
										// Switching to Manual and back to Width makes WPF measure
										// the width again now that the window is visible.
										SizeToContent = SizeToContent.Width;

										this.Activate();
                                        
										// 最前面へ表示するため、2回指定する必要がある
										Topmost = true;
										// Setting Topmost and then clearing it raises the window
										// above the others without leaving it pinned on top.
										Topmost = false;

										this.Focus();
										break;
									case Parameters.ECommand.QUIT:
                                        
                                        // Close処理
                                        try
                                        {
                                            // Watching stops first, so no ADDNEW follows the QUIT
                                            // echo.
                                            LookStop();

                                            // Pipeに送信した後にプロセスを終了しても上記が
                                            // 送信される以下の処理を実施する
                                            m_pipeProxy.SendData(pm);
                                            // The received QUIT is echoed back before the factory
                                            // closes; closing a ChannelFactory also closes the
                                            // channels it created.
                                            m_pipeFactory.Close();

                                            // Dispatcher.InvokeShutdown() で終了処理さらる
                                            // BeginInvoke の場合は、メッセージループへ処理が返らないと
                                            // メッセージを処理しないため、終了処理まで行わない
                                            this.Dispatcher.InvokeShutdown();
                                            
                                            // Shutdown処理の完了を待つ
                                            while (!this.Dispatcher.HasShutdownStarted)
                                            {
                                                System.Threading.Thread.Sleep(10);
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            // A failure is only logged, and if it happens before
                                            // InvokeShutdown the process keeps running.
                                            Log.LogWrite("Command1 : " + ex.ToString());
                                        }
                                        break;

                                    default:
                                        break;
								}
						});

					// Messages to the other process go through this proxy; the lambda given to
					// CreatePipeFactory handles the Parameters that come back.
					m_pipeProxy = m_pipeFactory.CreateChannel();
                                 
                    // Proxyオブジェクトの生存有無監視イベント
                    ((ICommunicationObject)m_pipeProxy).Closed += new EventHandler(delegate(Object obj, System.EventArgs args)
                            {
                                // Channel events can arrive off the UI thread, so the cleanup is
                                // marshalled with Invoke before it touches fields and the
                                // Dispatcher.
                                this.Dispatcher.Invoke(delegate()
                                {
									Log.LogWrite("Closed。終了します。");
									try
									{
	                                	// With both fields cleared, SendCommand does nothing for
	                                	// any call made during shutdown.
	                                	m_pipeFactory = null;
										m_pipeProxy = null;

										// Dispatcher.InvokeShutdown() で終了処理さらる
										// BeginInvoke の場合は、メッセージループへ処理が返らないと
										// メッセージを処理しないため、終了処理まで行わない
										this.Dispatcher.InvokeShutdown();
                                        
										// Shutdown処理の完了を待つ
										while (!this.Dispatcher.HasShutdownStarted)
										{
											System.Threading.Thread.Sleep(10);
										}
									}
									catch (Exception) {}
								});
                            });
                    ((ICommunicationObject)m_pipeProxy).Faulted += new EventHandler(delegate(Object obj, System.EventArgs args)
                            {
                                // Marshalled to the UI thread like Closed; the shutdown itself is
                                // left to the Closed handler.
                                this.Dispatcher.Invoke(delegate()
                                    {
										// Faultedのときは、Closeする(入ると、Closed判定が出る)
										Log.LogWrite("Faulted。終了します。");
                                		try
										{
	                                   		((ICommunicationObject)m_pipeProxy).Close();
										}
										catch (System.ServiceModel.CommunicationObjectFaultedException)
										{
											// Never recoverable // already CommunicationObjectState.Faulted
										}
										catch (Exception ex)
										{
											Log.LogWrite(ex.ToString());
										}
                                    });
                            });
					
					// The first INIT request confirms the pipe works; failure here shuts the
					// process down.
					try
					{
						// アップロードを要求する
						// Sent directly: SendCommand only logs a failure, which would skip the catch.
						m_pipeProxy.SendData(new Parameters { Command = Parameters.ECommand.INIT });
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message,
						                "続行不能なエラーが発生しました。終了します。",
						                MessageBoxButton.OK,
						                MessageBoxImage.Error);
						Log.LogWrite(ex.ToString());
	                    // Clearing the fields keeps SendCommand away from the failed channel.
	                    m_pipeFactory = null;
						m_pipeProxy = null;
                              
						// Dispatcher.InvokeShutdown() で終了処理さらる
						// BeginInvoke の場合は、メッセージループへ処理が返らないと
						// メッセージを処理しないため、終了処理まで行わない
						this.Dispatcher.InvokeShutdown();
                              
						// Shutdown処理の完了を待つ
						while (!this.Dispatcher.HasShutdownStarted)
						{
							System.Threading.Thread.Sleep(10);
						}
					}
				});

            // ウインドウを表示するまでタスクバーに表示しないように設定
			ShowInTaskbar = false;
        }
        
        /// <summary>
        /// 送信者クライアントにメッセージを送る
        /// </summary>
        /// <param name="command"></param>
        private void SendCommand(Parameters.ECommand command)
        {
            // Does nothing once the channel is gone and only logs a failed send, so callers never
            // see an error.
            if (m_pipeProxy != null)
            {
                try
                {
                    Parameters pm = new Parameters();
                    pm.Command = command;
                    m_pipeProxy.SendData(pm);
                }
                catch (System.Exception ex)
                {
                    Log.LogWrite(ex.ToString());
                }
            }
        }
        
        // ウインドウを表示する
        private void ShowWindow()
        {
            try
            {
                // Shows the window, brings it out of minimized state and activates it; any
                // exception is swallowed.
                this.Visibility = System.Windows.Visibility.Visible;
                
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    WindowState = System.Windows.WindowState.Normal;
                }
                
                Activate();
            }
            catch {}
        }

        /// <summary>
        /// ウィンドウが最小化されたとき、自動で非表示にする
        /// </summary>
        /// <param name="sender">イベント元インスタンス</param>
        /// <param name="e">イベント引数</param>
        private void Window_StateChanged(object sender, EventArgs e)
		{
            // ウィンドウがデフォルトの最小化で動く時の対策
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                // Minimizing becomes hiding at Normal state, so the window is not minimized the
                // next time it is shown.
                this.WindowState = System.Windows.WindowState.Normal;
				this.Visibility = Visibility.Hidden;
			}
		}
        
        /// <summary>
        /// 「X」ボタンを押したとき、終了しないで非表示にする
        /// </summary>
        /// <param name="sender">イベント元インスタンス</param>
        /// <param name="e">イベント引数</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // ウィンドウが最小化される前に動く処理
            try
			{
				// OSの課す制限を回避できないため以下を採用する
				e.Cancel = true;
				// Because the close is cancelled, the user can never close the window; the process
				// ends only through the Dispatcher shutdowns in the pipe handlers.
				this.Visibility = Visibility.Hidden;
            }
            catch {}
		}
		
        /// <summary>
        /// ウインドウが最初にアクティブになったときのボタン表示を更新する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
		{
			if (!m_b1stActivated)
			{
				// The flag is set before the try, so this block runs once even if updating the
				// buttons fails.
				m_b1stActivated = true;
                
				// ボタンの表示を更新
				try
				{
					btnStart.IsEnabled = true;
					btnStop.IsEnabled = false;
				}
                catch (System.Exception ex)
                {
                    Log.LogWrite(ex.ToString());
                }

				// Focusをボタンへ設定する
				TraversalRequest request = new TraversalRequest(FocusNavigationDirection.First);
				// Moves keyboard focus to the first focusable element in tab order.
				this.MoveFocus(request);
			}
		}
        #endregion


        #region 制御部
        /// <summary>
        /// ファイル変更処理
        /// </summary>
        /// <param name="strFullPath">変更されたフルパス</param>
        private bool DoFileChanged(string strFullPath)
        {
            bool bRet = false;

            try
            {
                // An empty path returns false without touching the disk.
                if (strFullPath.Length > 0)
                {
                    // ファイルを移動する
                    string strToPath = txtDataPathName.Text + "\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".prn";
                    System.IO.File.Move(strFullPath, strToPath);

                    // 表示変更指示を行う
                    Parameters pm = new Parameters();
                    pm.Command = Parameters.ECommand.ADDNEW;
                    pm.DataPathName = strToPath;
                    // ADDNEW carries the new spool path in DataPathName.
                    m_pipeProxy.SendData(pm);

                    bRet = true;
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file counts as success, because Changed and Created both fire for one
                // write and the later event finds the file already moved; the retry loop must
                // stop.
                bRet = true;
            }
            catch (Exception ex)
            {
                // Other errors, such as the file still being open elsewhere, return false so the
                // caller retries.
                Log.LogWrite(ex.ToString());
            }

            return bRet;
        }
        
		private String ApplicationName
		{
			get { return "AvxPrintLooker"; }
		}
		
        private void LookStart()
        {
            // Does nothing while already watching, so a repeated INIT or Start click cannot create
            // a second watcher.
            if (m_watcher == null)
            {
                // ファイルの監視スレッドを開始する
                try
                {
                    m_watcher = new LookerFileClass(this, txtFilePathName.Text);
                }
                catch (Exception ex)
                {
                    // A port file whose folder does not exist cannot be watched.
                    Log.LogWrite(ex.ToString());
                    // Leaves m_watcher null and the buttons unchanged, so a later start can try
                    // again.
                    return;
                }

                // Subscribed before Start so no event is missed; the handler runs on the UI thread
                // through the window's Dispatcher.
                m_watcher.OnFileChangedEvent += (e) =>
                {
                    // ファイルが使用中の場合があるので、複数回試行する
                    for (int iCount = 0; iCount < 5; iCount++)
                    {
                        // Up to five attempts, with a 20 ms sleep before each retry, give at most
                        // 80 ms of waiting, all of it blocking the UI thread.
                        if (iCount > 0)
                        {
                            // 使用中と思われるので、20ms待つ
                            System.Threading.Thread.Sleep( 20);
                            Log.LogWrite(String.Format( "Repeat: {0}", iCount));
                        }

                        if (DoFileChanged(e.FullPath))
                        {
                            break;
                        }
                    }
                };
                
                if (m_watcher.Start())
                {
                    // ボタンの表示を更新
                    btnStart.IsEnabled = false;
                    btnStop.IsEnabled = true;
                    txbMessage.Text = "プリンタ出力を監視中です。";
                }
                else
                {
                    // A watcher that did not start is dropped, so the next start builds a new one.
                    m_watcher = null;
                }
            }
        }
        
        private void LookStop()
        {
            if (m_watcher != null)
            {
                // ファイルの監視を停止する
                if (m_watcher.Stop())
                {
                    // The field is cleared only when Stop reports that it had a live watcher.
                    m_watcher = null;
                    btnStart.IsEnabled = true;
                    btnStop.IsEnabled = false;
                    txbMessage.Text = "プリンタ出力の監視を停止しています。";
                }
            }
        }
        
        /// <summary>
        /// WINDOWPOSITION is sent first so the client compares its values with the screen before
        /// watching restarts.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			// 送信者クライアントへメッセージを送る
			SendCommand(Parameters.ECommand.WINDOWPOSITION);
              
			// ファイルの監視スレッドを開始する
			LookStart();
			
			// 非表示へ
			this.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Stops watching but leaves the pipe connected and the window shown.
		/// </summary>
		private void btnStop_Click(object sender, RoutedEventArgs e)
		{
			// ファイルの監視スレッドを停止する
			LookStop();
		}

		/// <summary>
		/// Hides the window without stopping watching, so file moves continue in the background.
		/// </summary>
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// 描画停止のみ
			this.Visibility = Visibility.Hidden;
		}
		#endregion
	}	// MainWindow Class
}	// Namespace AvxPrintLooker

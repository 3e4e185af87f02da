/*
 * Watches two server connections while a user is logged in and drives automatic reconnection
 * behind one warning dialog. A thread-pool timer probes both links every three seconds. On the
 * first failure it sees, the timer raises the shared _isDisconnected flag and queues the dialog. A
 * background loop polls that flag and restarts both clients. It clears the flag and closes the
 * dialog only after both links stay connected through a short stability window.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Services;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    public class SettingPageViewModel_Conn : NotifyPropertyChanged
	{
		private CancellationTokenSource _cts = new();

		private System.Threading.Timer? _connectAliveCheck_timer;

		private MainWindowViewModel _mainWindowViewModel;
		private SettingPage_Conn _settingPage_Conn;

		public LoginPage? _loginPage;

		/// <summary>
		/// Set by the timer on first detection and cleared only by the worker after a stable
		/// reconnect. It is volatile because the two run on different threads.
		/// </summary>
		private volatile bool _isDisconnected = false;   // 🔥 중복 호출 방지
		private readonly SemaphoreSlim _reconnectLock = new(1, 1);

		// 메세지박스 1개만 띄우도록 제어
		private bool _isMessageBoxOpen = false;
		private MessageBoxWindow? _msgBox_networkError;

		public SettingPageViewModel_Conn(MainWindowViewModel mainWindowViewModel, SettingPage_Conn settingPage_Conn)
		{
			_settingPage_Conn = settingPage_Conn;
			_mainWindowViewModel = mainWindowViewModel;

			// A due time of 0 runs the first check at once, then every 3000 ms on a thread-pool
			// thread.
			_connectAliveCheck_timer = new(ConnectAliveCheck, null, 0, 3000);

			// 작업자 스레드 시작 (Alert 방식)
			_ = Task.Run(() => ReconnectWorker(_cts.Token));
		}

		private void ConnectAliveCheck(object? state)
		{
			if (_mainWindowViewModel.user == null)
				return;

			if (_mainWindowViewModel.FramePage == _mainWindowViewModel.settingPage_Conn)
				return;

			// A null query client counts as alive here, while a null TCP client counts as dead.
			bool dsdbDead =
				SOLDERAQueryClient._client != null &&
				!SOLDERAQueryClient._client.Connected;

			bool scDead =
				_mainWindowViewModel.TcpAsyncClient.client == null ||
				!IsSocketAlive(_mainWindowViewModel.TcpAsyncClient.client);

			bool disconnected = dsdbDead || scDead;

			if (disconnected && !_isDisconnected)
			{
				// 🔥 끊김 감지 → 딱 1번만 강제
				_isDisconnected = true;
				ShowMessageBox();
			}
		}

		private bool IsSocketAlive(Socket socket)
		{
			try
			{
				// Poll returns true when data is readable or the peer has closed. Readable with
				// zero bytes available means an orderly close, so the socket is reported dead. Any
				// exception also reports dead.
				return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
			}
			catch
			{
				return false;
			}
		}

		private async Task ReconnectWorker(CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				if (_isDisconnected)
				{
					if (await TryReconnectStableAsync())
					{
						_isDisconnected = false;
						CloseMessageBox();
					}
					else
					{
						// If the user dismissed the dialog, it is shown again. Cancelling the
						// token makes Task.Delay throw, which ends the loop.
						if (!_isMessageBoxOpen)
							ShowMessageBox();

						await Task.Delay(2000, token);
					}
				}
				else
				{
					await Task.Delay(500, token);
				}
			}
		}

		/// <summary>
		/// 메세지박스 1개만 노출
		/// </summary>
		private void ShowMessageBox()
		{
			if (_isMessageBoxOpen)
				return;

			_isMessageBoxOpen = true;

			Application.Current.Dispatcher.InvokeAsync(() =>
			{
				// Rechecked on the UI thread because a reconnect may have succeeded between
				// queueing and running this callback.
				if (!_isDisconnected)
				{
					_isMessageBoxOpen = false;
					return;
				}

				_msgBox_networkError = new MessageBoxWindow("에러", "서버와의 통신이 원활하지 않습니다.", "자동으로 재연결을 시도합니다.");
				// ShowDialog blocks here until the window closes, either by the user or through
				// CloseMessageBox. Afterwards the flag is cleared so a later failure can show it
				// again.
				_msgBox_networkError.ShowDialog();

				_msgBox_networkError = null;
				_isMessageBoxOpen = false;
			});
		}

		private void CloseMessageBox()
		{
			Application.Current.Dispatcher.InvokeAsync(() =>
			{
				_msgBox_networkError?.Close();
			});
		}

		private async Task<bool> TryReconnectStableAsync()
		{
			// A zero timeout makes an overlapping attempt return false at once. This return sits
			// outside the try, so the finally releases only a lock that was taken.
			if (!await _reconnectLock.WaitAsync(0))
				return false;

			try
			{
				AuthLogger.ConnInfo("RECONNECT attempt (DSDB Proxy Server + SC Server)");

				// 1. DSDB Proxy Server 연결 시도
				await SOLDERAQueryClient.Instance.TryConnectAsync();

				// 2. SC 서버(TCP) 연결 시도
				_mainWindowViewModel.TcpAsyncClient.StopClient();
				_mainWindowViewModel.TcpAsyncClient.StartClient();

				// 3. 연결 유지 확인
				for (int i = 0; i < 5; i++)
				{
					// Five checks 500 ms apart (about 2.5 s) must all find both clients connected,
					// and one miss fails the attempt. Unlike the timer, this uses Connected and
					// treats a null query client as not alive.
					await Task.Delay(500);

					bool dsdbAlive =
						SOLDERAQueryClient._client != null &&
						SOLDERAQueryClient._client.Connected;

					bool scAlive =
						_mainWindowViewModel.TcpAsyncClient.client != null &&
						_mainWindowViewModel.TcpAsyncClient.client.Connected;

					if (!dsdbAlive || !scAlive)
					{
						AuthLogger.ConnWarn(
							$"RECONNECT not stable (DSDB Proxy Server={dsdbAlive}, SC Server={scAlive})");
						return false;
					}
				}

				AuthLogger.ConnInfo("RECONNECT success (DSDB Proxy Server + SC Server stable)");
				return true;
			}
			catch (Exception ex)
			{
				AuthLogger.ConnError("RECONNECT exception: " + ex.Message);
				return false;
			}
			finally
			{
				_reconnectLock.Release();
			}
		}
	}
}

/*
 * Lets the UI thread handle pending messages by running a nested dispatcher frame that a
 * Background-priority callback ends, so queued work of higher priority runs first.
 */
using System.Windows;
using System.Windows.Threading;

namespace FourthView
{
	public static class UiControl
	{
		/// <summary>
		/// 現在キューにあるWindowsメッセージを処理する
		/// </summary>
		public static void DoEvents()
		{
			//新しいネストしたフレームを作成する
			DispatcherFrame f = new DispatcherFrame();
			//Backgroundの優先順位でExitFrames()が呼び出されるようにする
			Dispatcher.CurrentDispatcher.BeginInvoke(
				DispatcherPriority.Background,
				new DispatcherOperationCallback(ExitFrames), f);
			//ネストしたフレームを開始する
			Dispatcher.PushFrame(f);
		}

		public static object ExitFrames(object f)
		{
			//ネストしたフレームを終了する
			((DispatcherFrame)f).Continue = false;

			return null;
		}
	}
}

using System;
using System.Windows;

namespace FourthView
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public class App : System.Windows.Application
	{
		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{

			this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
		}

		/// <summary>
		/// アプリケーションのエントリ ポイントです。
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.STAThreadAttribute()]
		public static void Main()
		{
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}

	}
}

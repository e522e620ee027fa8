using System;
using System.Collections.Generic;
using System.IO;
using SharpDX.Direct3D9;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FourthView.Tests
{
	/// <summary>
	/// ViewModel joined as MainWindow joins it: errors collected, the file dialog answered with a file
	/// written from the figure's text. The draw thread's scenes are read off the Direct3D 9 stand-in.
	/// </summary>
	sealed class Viewer : IDisposable
	{
		public readonly ViewModel ViewModel = new ViewModel();
		public readonly List<string> Errors = new List<string>();
		/// <summary>
		/// This file stands in for the file dialog's choice and is deleted in Dispose.
		/// </summary>
		private readonly string path = Path.GetTempFileName();

		public Viewer(string figure = null)
		{
			ViewModel.FileErrorEvent = Errors.Add;
			ViewModel.FileSelectAction = () => path;
			ViewModel.Initialize(IntPtr.Zero);
			if (figure != null) Open(figure);
		}

		public Status Status { get { return ViewModel.Status; } }

		/// <summary>Opens the figure through the LoadFile command, as the button does.</summary>
		public void Open(string figure)
		{
			File.WriteAllText(path, figure);
			Change(() => ViewModel.LoadFile.Execute(null));
		}

		/// <summary>Forgets the scenes presented so far, then makes the change.</summary>
		public void Change(Action change)
		{
			Scene scene;
			// Device.Presented is shared by every viewer, so tests run one at a time. Draining it
			// means Next sees only what comes after the change.
			while (Device.Presented.TryTake(out scene)) { }
			change();
		}

		/// <summary>The next scene presented that meets the condition, waiting 10 s at most.</summary>
		public Scene Next(Func<Scene, bool> until = null)
		{
			var deadline = DateTime.UtcNow.AddSeconds(10);
			Scene scene;
			// The remaining time is clamped at zero, so a passed deadline gives one last try
			// without a negative wait.
			while (Device.Presented.TryTake(out scene, (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds)))
			{
				if (until == null || until(scene)) return scene;
			}
			throw new TimeoutException("no such scene was presented");
		}

		public void Dispose()
		{
			ViewModel.Terminate();
			File.Delete(path);
		}
	}
}

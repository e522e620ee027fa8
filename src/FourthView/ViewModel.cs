/*
 * View model for the main window. It owns the status and the model and exposes commands that reset
 * rotation, load a file, show or hide all cells and step the rotation angle. It raises
 * PropertyChanged for Polychoron whenever a load succeeds.
 */
using System;
using System.Linq;

using System.ComponentModel;
using System.Windows.Input;

namespace FourthView
{
	public class ViewModel : INotifyPropertyChanged
	{
		private Status _status;
		private Model _model;

		private int _rotateAngle;

		public ViewModel()
		{
			_status = new Status();
			_model = new Model(_status);
			_rotateAngle = 45;

			ResetRotation = new DelegateCommand(() =>
			{
				_status.Inertia = false;
				_model.Reset4DWorld();
			});
			// Restores the previous path when the chosen file fails to load, so a failed load
			// leaves Status.FilePath as it was.
			LoadFile = new DelegateCommand(() =>
			{
				if (FileSelectAction != null)
				{
					var bk = this.Status.FilePath;
					this.Status.FilePath = FileSelectAction();
					if (_model.LoadFile())
					{
						OnPropertyChanged("Polychoron");
					}
					else
					{
						this.Status.FilePath = bk;
					}
				}
			});
			ShowAllCells = new DelegateCommand(() =>
			{
				if (_model.polychoron != null)
				{
					foreach (Cell cell in _model.polychoron.Cells)
					{
						cell.Visible = true;
					}
				}
			});
			HideAllCells = new DelegateCommand(() =>
			{
				if (_model.polychoron != null)
				{
					foreach (Cell cell in _model.polychoron.Cells)
					{
						cell.Visible = false;
					}
				}
			});
			// The predicates are re-queried through OnCanExecuteChanged in the RotateAngle setter,
			// so each button is enabled only while the angle can still move toward 180 or 0.
			AnglePlus = new DelegateCommand2(() =>
			{
				RotateAngle += 1;
			}, () => _rotateAngle < 180);
			AngleMinus = new DelegateCommand2(() =>
			{
				RotateAngle -= 1;
			}, () => _rotateAngle > 0);
		}

		public Polychoron Polychoron
		{
			get { return _model.polychoron; }
		}

		public Status Status
		{
			get { return _status; }
		}

		public Func<string> FileSelectAction { get; set; }

		public Action<String> FileErrorEvent
		{
			get { return _model.FileErrorEvent; }
			set { _model.FileErrorEvent = value; }
		}

		/// <summary>
		/// FileErrorEvent must be set before this runs, because a failed DirectX start calls it
		/// directly. A first command-line argument, if present, is loaded as the file even after
		/// that failure.
		/// </summary>
		public void Initialize(IntPtr surfaceHandle)
		{
			if (!_model.Initialize(surfaceHandle))
			{
				_status.Controlable = false;
				FileErrorEvent("DirectXの初期化に失敗しました。");
			}
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length >= 2)
			{
				_status.FilePath = args[1];
				ReadFile();
			}
		}

		public void Terminate()
		{
			_model.Terminate();
		}


		public void ReadFile()
		{
			if(_model.LoadFile())
			{
				OnPropertyChanged("Polychoron");
			}
		}

		public int RotateAngle
		{
			get { return _rotateAngle; }
			set
			{
				if (_rotateAngle != value)
				{
					// The change test uses the unclamped value, so setting 200 while at 180 still
					// raises the notifications and the stored value stays 180.
					_rotateAngle = Math.Max(0, Math.Min(180, value));
					OnPropertyChanged("RotateAngle");
					AnglePlus.OnCanExecuteChanged();
					AngleMinus.OnCanExecuteChanged();
				}
			}
		}

		public ICommand ResetRotation { get; private set; }

		public ICommand LoadFile { get; private set; }

		public ICommand ShowAllCells { get; private set; }
		public ICommand HideAllCells { get; private set; }

		public DelegateCommand2 AnglePlus { get; private set; }
		public DelegateCommand2 AngleMinus { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	public class DelegateCommand : ICommand
	{
		private Action action;

		public DelegateCommand(Action action)
		{
			this.action = action;
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Handlers are discarded; CanExecute is always true, so there is never a change to report.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public void Execute(object parameter)
		{
			action();
		}
	}

	public class DelegateCommand2 : ICommand
	{
		private Action _action;
		private Func<bool> _predicate;

		public DelegateCommand2(Action action, Func<bool> predicate)
		{
			_action = action;
			_predicate = predicate;
		}

		public bool CanExecute(object parameter)
		{
			return _predicate();
		}

		public event EventHandler CanExecuteChanged;

		public void Execute(object parameter)
		{
			_action();
		}

		/// <summary>
		/// Callers invoke this after the state read by the predicate changes, so bound controls
		/// query CanExecute again.
		/// </summary>
		public void OnCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged(this, new EventArgs());
		}
	}
}

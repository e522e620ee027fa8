/*
 * Turns mouse drags, key state, buttons, file dialogs and dropped files into changes on the shared
 * ViewModel and its Status, which the drawing side reads. The constructor takes the ViewModel from
 * the window resources and gives it callbacks for showing errors and picking a file. Rendering
 * starts in Window_ContentRendered, once the draw surface has a handle, and Window_Closing ends
 * it. The mouse handlers keep the last pointer position and add the movement since then to one or
 * two rotation properties. The button and the Shift state, tracked by the key handlers, choose
 * which properties.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SharpDX;
using System.IO;
using Zenvatro.DXManager;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace FourthView
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pointer position at the previous handled mouse event, used to turn each move into a
        /// delta; set again on every press and after every handled move.
        /// </summary>
        private int oldX;
        private int oldY;
        /// <summary>
        /// True between a left or right press and its release; moves are ignored otherwise.
        /// </summary>
        private bool pushing = false;
        /// <summary>
        /// Which button began the drag; it selects the rotation planes a move changes.
        /// </summary>
        private bool right = false;

        /// <summary>
        /// Kept up to date by Window_KeyDown and Window_KeyUp: Shift switches the drag mapping, and
        /// Ctrl lets a running inertia spin continue when a new drag starts.
        /// </summary>
        private bool shift;
        private bool ctrl;
        /// <summary>
        /// Mirrors the inertia checkbox; while false, releasing the mouse never starts a spin.
        /// </summary>
        private bool inertia = false;
        ViewModel viewModel;

        public MainWindow()
        {
            this.InitializeComponent();

            // The resources are filled by InitializeComponent, so this lookup has to come after
            // that call.
            viewModel = (ViewModel)this.Resources["viewModel"];
            // These callbacks let the ViewModel report errors and ask for a path without holding a
            // reference to the window.
            viewModel.FileErrorEvent = (text) => ShowErrors(text);
            viewModel.FileSelectAction = () => OpenFile();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            viewModel.Terminate();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tabMenu.SelectedIndex = 0;
            // The drawing surface's native handle is handed over only after the content has
            // rendered, not in the constructor.
            viewModel.Initialize(drawSurface.Handle);
        }

        private void pctD3D_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Without Ctrl, any press stops an inertia spin; with Ctrl the spin goes on, and the
            // new drag adds to the pending rotations it keeps reapplying.
            if(!ctrl) viewModel.Status.Inertia = false;

            // Only the left or right button starts a drag; other buttons are ignored.
            if ((e.Button & (System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right)) != 0)
            {
                right = (e.Button == System.Windows.Forms.MouseButtons.Right);
                pushing = true;
                oldX = e.X;
                oldY = e.Y;
            }
        }

        private void pctD3D_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // With inertia enabled, the release point is handled as one last move. Inertia is then
            // switched on only if Status still has a pending rotation that the draw thread has not
            // yet used up. Example: a final 3-pixel upward left drag leaves RotationXU at 3, and
            // Calc then applies that step on every pass.
            if (inertia)
            {
                pctD3D_MouseMove(sender, e);
                if (viewModel.Status.RotateRequested)
                {
                    viewModel.Status.Inertia = true;
                }
            }
            // The drag ends after the optional last move, so that move still sees pushing as true.
            pushing = false;
        }

        private void pctD3D_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (pushing)
            {
                // Mapping: Shift with right sends vertical motion to XY, and Shift with left sends
                // the angle swept around a point to ZU. Right alone sends horizontal motion to YZ
                // and vertical motion to XZ; left alone sends horizontal to YU and vertical to XU.
                // Deltas are old minus new, so moving up from y 100 to y 90 adds 10.
                if (shift)
                {
                    if (right)
                    {
                        viewModel.Status.RotationXY += (oldY - e.Y);
                    }
                    else
                    {
                        // Angle swept around the point (400, 200) between the previous and the
                        // current pointer, divided by DG.PI1. Example: from (500, 200) to (400,
                        // 300) gives Atan2(100, 0) − Atan2(0, 100) = π/2 before the division. The
                        // result is fractional, which is why RotationZU is a float.
                        float angle = (float)(
                            Math.Atan2(e.Y - 200, e.X - 400) - Math.Atan2(oldY - 200, oldX - 400)
                        ) / DG.PI1;

                        viewModel.Status.RotationZU += angle;
                    }
                }
                // Not Shift
                else if (right)
                {
                    viewModel.Status.RotationYZ += (oldX - e.X);
                    viewModel.Status.RotationXZ += (oldY - e.Y);
                }
                // Left
                else
                {
                    viewModel.Status.RotationYU += (oldX - e.X);
                    viewModel.Status.RotationXU += (oldY - e.Y);
                }

                // Storing the position after each move makes every call add only the change since
                // the last one. A drag's total rotation therefore equals its total movement.
                oldX = e.X;
                oldY = e.Y;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked.
            inertia = chkInertia.IsChecked ?? false;
            // Unchecking stops a running spin at once; checking starts nothing until the next
            // mouse release.
            if (!inertia) viewModel.Status.Inertia = false;
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is cancelled or gives a
        /// blank name.
        /// </summary>
        private string OpenFile()
        {
            var dlg = new OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".txt",
                DereferenceLinks = true,
                Filter = "4th View図形ファイル|*.4tv|全てのファイル|*.*",
                Multiselect = false,
                ValidateNames = true,
                Title = "図形ファイルの選択...",
            };
            // ShowDialog returns a nullable bool; null is treated like a cancel.
            if ((dlg.ShowDialog(this) ?? false) && !string.IsNullOrWhiteSpace(dlg.FileName))
            {
                return dlg.FileName;
            }
            return "";
        }

        private void ShowErrors(string text)
        {
            MessageBox.Show(text, "4th View", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            // The copy effect is offered only if at least one dropped path is an existing file;
            // otherwise Effects keeps the value it arrived with.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (var path in filePaths)
                {
                    if (File.Exists(path))
                    {
                        e.Effects = DragDropEffects.Copy;
                        break;
                    }
                }
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first existing path is used; the path goes into Status before the
                // ViewModel is asked to read, and the other dropped files are ignored.
                foreach (var path in filePaths)
                {
                    if (File.Exists(path))
                    {
                        viewModel.Status.FilePath = path;
                        viewModel.ReadFile();
                        break;
                    }
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Left and right Shift share one flag, so releasing either clears it even while the
            // other is still held; Ctrl works the same way.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                shift = true;
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ctrl = true;
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                shift = false;
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ctrl = false;
            }
        }

        /// <summary>
        /// Each button pair adds RotateAngle to one pending rotation or subtracts it. The XW and YW
        /// buttons drive RotationXU and RotationYU. XY_Plus also clears Inertia first.
        /// </summary>
        private void XY_Plus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.Inertia = false;
            viewModel.Status.RotationXY += viewModel.RotateAngle;
        }

        private void XY_Minus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationXY -= viewModel.RotateAngle;
        }

        private void XZ_Plus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationXZ += viewModel.RotateAngle;
        }

        private void XZ_Minus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationXZ -= viewModel.RotateAngle;
        }

        private void XW_Plus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationXU += viewModel.RotateAngle;
        }

        private void XW_Minus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationXU -= viewModel.RotateAngle;
        }

        private void YZ_Plus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationYZ += viewModel.RotateAngle;
        }

        private void YZ_Minus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationYZ -= viewModel.RotateAngle;
        }

        private void YW_Plus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationYU += viewModel.RotateAngle;
        }

        private void YW_Minus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationYU -= viewModel.RotateAngle;
        }

        private void ZW_Plus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationZU += viewModel.RotateAngle;
        }

        private void ZW_Minus(object sender, RoutedEventArgs e)
        {
            viewModel.Status.RotationZU -= viewModel.RotateAngle;
        }
    }
}

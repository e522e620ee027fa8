/*
 * Runs the 4D figure's drawing loop as a background task and turns Status changes into work for
 * it. status_PropertyChanged, reached through the Status setters, only raises flags. The Run loop
 * checks those flags on each pass and calls Calc to rotate and project the figure, RecalcColor for
 * lighting alone, the Reset3D methods for scale, projection and camera, and Draw when something
 * changed. Initialize must come first: it prepares the device and matrices, subscribes to Status
 * and starts the loop, while Terminate stops the loop and frees the device. LoadFile parses a new
 * figure and swaps it in only while the loop is stopped.
 */
using Zenvatro.DXManager;
using DXManager = Zenvatro.DXManager;
using SharpDX;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace FourthView
{
    /// <summary>描画機能と図型情報を提供するクラス</summary>
    public class Model
    {
        #region DataMembers

        /// <summary>ビュー行列</summary>
        private Matrix left, right;

        /// <summary>多様体の回転を記録する行列</summary>
        private Matrix5 world;

        /// <summary>多様体から見た視線</summary>
        private Matrix5 view;

        /// <summary>描画状態を保持するオブジェクト</summary>
        private Status status;

        /// <summary>描画の必要フラグ</summary>
        private bool world4Changed,
            world4Reset,
            lightChanged,
            holeSizeChanged,
            /// <summary>行列計算の必要ﾌﾗｸﾞ。再描画をいずれするとき true</summary>
            recalc,
            /// <summary>再描画の必要ﾌﾗｸﾞ</summary>
            redraw,
            viewChanged,
            projectionChanged,
            world3Changed,
            view4Changed;


        #endregion

        #region プロパティ

        /// <summary>図形のエラー発生時に呼び出される、他人が設定するデリゲードを格納する</summary>
        public Action<string> FileErrorEvent { get; set; }

        /// <summary>描画される図形を保持する</summary>
        public Polychoron polychoron;

        /// <summary>背景色</summary>
        private int backColor;

        /// <summary>描画スレッド終了のフラグ</summary>
        private bool endFlag;

        /// <summary>描画スレッド</summary>
        private Task drawThread;

        #endregion

        /// <summary>コンストラクタ</summary>
        /// <param name="status">描画状態を初期化するオブジェクト</param>
        public Model(Status status)
        {
            // Status is kept here and also in a static field of Polychoron, so every figure reads
            // the same settings; constructing another Model replaces that static for all of them.
            this.status = status;
            Polychoron.status = status;

            // Static callback: a cell's visibility change only asks for a redraw, which the loop
            // performs on its next pass.
            Cell.VisibleChanged = () => redraw = true;
        }

        /// <summary>DirectXGraphics3D IDirect3DDevice9を初期化処理する</summary>
        /// <param name="surfaceHandle">Direct3Dを関連付けするコントロールのハンドル</param>
        /// <returns>初期化処理の成功ならば真、失敗ならば偽</returns>
        public bool Initialize(IntPtr surfaceHandle)
        {
            // DXManagerの準備
            if (!DXManager.DG.Initialize(surfaceHandle, 800, 400, true))
            {
                // If device setup fails, nothing else is set up: no subscription is made and no
                // loop starts.
                return false;
            }

            // Reset3DWorld also runs Reset3DProjection and Reset3DView, so scale, projection and
            // camera all come from Status here; the projection is then assigned once more just
            // below. With the defaults, zDep = ZDepth × DrawSize ≈ 11.36 × 80 ≈ 909, which gives
            // near ≈ 91 and far ≈ 1818.
            Reset3DWorld();
            // 4D view matrix built from WDepth; later WDepth changes only rewrite its r4c4 entry
            // in Calc.
            view = Matrix5.View(status.WDepth, status.WDepth);

            float zDep = status.ZDepth * status.DrawSize;
            DXManager.DG.Projection =
                MatrixUt.PerspectiveLH(zDep, zDep / 10.0f, zDep * 2.0f);

            world = new Matrix5();

            // Makes the first pass with a figure run a full Calc, including face holes and colors.
            recalc = true;
            holeSizeChanged = true;
            lightChanged = true;
            backColor = DXManager.DG.BLACK;

            // Subscribing only after setup means changes made before Initialize raise no flags;
            // the code above reads their current values directly instead.
            status.PropertyChanged += status_PropertyChanged;

            // The loop only sleeps while polychoron is null.
            StartDrawThread();
            return true;
        }

        /// <summary>終了処理</summary>
        public void Terminate()
        {
            // The loop is joined before the device is disposed, so the last Draw has finished
            // before the device is released.
            StopDrawThread();
            DXManager.DG.Dispose();
        }

        private void StartDrawThread()
        {
            // Only one loop may run at a time; starting again without stopping throws.
            if (drawThread != null)
            {
                throw new Exception("描画スレッドは動作中です。");
            }

            // endFlag has to be lowered before the task starts, otherwise a true value left from
            // the last stop would end Run at once.
            endFlag = false;
            drawThread = Task.Factory.StartNew(Run);
        }

        private void StopDrawThread()
        {
            if (drawThread != null)
            {
                // Run checks endFlag only between passes, so Wait returns after the current pass,
                // including any Draw, is complete. Clearing drawThread allows StartDrawThread to
                // be called again.
                endFlag = true;
                drawThread.Wait();
                drawThread.Dispose();
                drawThread = null;
            }
        }

        public bool LoadFile()
        {
            // A missing file returns false with no message.
            if (File.Exists(status.FilePath))
            {
                string errors;
                string text = null;
                try
                {
                    // Encoding.Default is used, so the figure file has to be in the platform's
                    // default encoding.
                    text = File.ReadAllText(status.FilePath, Encoding.Default);
                }
                catch(Exception e)
                {
                    FileErrorEvent(
                        "図形ファイル読み込み中にエラーが発生しました：\n" + e.ToString()
                    );
                }
                // text stays null only when reading threw, and that error has already been
                // reported.
                if (text == null)
                {
                    return false;
                }

                // Controlable is cleared before parsing and set back on both the error return and
                // the success path below.
                status.Controlable = false;
                UiControl.DoEvents();

                // いったん読み込んで図形を作る
                Polychoron p = Polychoron.FromText(text, out errors);

                // Non-blank error text means the parse is reported and dropped; the current figure
                // and the running loop stay untouched.
                if (!string.IsNullOrWhiteSpace(errors) && FileErrorEvent != null)
                {
                    // 不正な図形なら表示してやめる
                    FileErrorEvent("図形ファイル読み込み中にエラーが発生しました：\n" + errors);
                    status.Controlable = true;
                    return false;
                }

                // データの入れ替え。
                StopDrawThread();
                UiControl.DoEvents();

                // The figure is replaced only while no loop runs, so Run cannot switch figures
                // between its Calc and its Draw.
                polychoron = p;

                // A new figure needs its transform, hole sizes and colors computed from the
                // current Status. Reset4DWorld also clears the accumulated rotation, so the figure
                // starts unrotated.
                recalc = true;
                holeSizeChanged = true;
                lightChanged = true;

                Reset4DWorld();

                status.Controlable = true;
                // The restart comes last, after all flags are set, so the first pass runs Calc on
                // the new figure.
                StartDrawThread();

                return true;
            }
            return false;
        }

        private void Run()
        {
            // Each pass updates geometry or colors, then the 3D camera, then draws or sleeps; only
            // endFlag ends the loop.
            while (!endFlag)
            {
                if (polychoron != null)
                {
                    // Calc clears lightChanged itself, so RecalcColor runs only on passes with no
                    // recalc pending.
                    if (recalc)
                    {
                        Calc();
                    }
                    else if (lightChanged)
                    {
                        RecalcColor();
                    }

                    // Each Reset3D method calls the next in the chain World → Projection → View
                    // and clears its own flag, so the first raised flag covers the ones after it.
                    if (world3Changed)
                    {
                        Reset3DWorld();
                    }
                    else if (projectionChanged)
                    {
                        Reset3DProjection();
                    }
                    else if (viewChanged)
                    {
                        Reset3DView();
                    }

                    // Idle passes sleep 50 ms, and without a figure the loop sleeps 100 ms, so
                    // changes are picked up within about that time.
                    if (redraw)
                    {
                        Draw();
                    }
                    else
                    {
                        Thread.Sleep(50);
                    }
                }
                else
                {
                    Thread.Sleep(100);
                }

            }
        }

        private void Run(object sender, EventArgs e)
        {
            if (polychoron != null)
            {
                if (recalc)
                {
                    Calc();
                }
                else if (lightChanged)
                {
                    RecalcColor();
                }

                if (redraw)
                {
                    Draw();
                }
            }
        }

        /// <summary>図形の座標を変換し、結果をメッシュに書き出す</summary>
        private void Calc()
        {
            // The flags are lowered before the work so that a Status change during the transform
            // raises them again and is handled on the next pass rather than lost.
            recalc = false;
            redraw = true;
            lightChanged = false;
            // Face holes are rebuilt only after FaceHoleSize changes, Initialize or a new load.
            if (holeSizeChanged)
            {
                holeSizeChanged = false;
                polychoron.RecalcFaceHole(status.FaceHoleSize);
            }

            // 世界初期化
            if (world4Reset)
            {
                // world goes back to its starting state before any pending rotation is applied on
                // this pass.
                world4Reset = false;
                world.Initialize();
            }

            if (world4Changed)
            {
                // Without inertia, each pending rotation is applied once and set to zero. Zeroing
                // goes through the Status setter, whose notification raises world4Changed and
                // recalc again, so one more pass follows with nothing left to turn. With inertia
                // the values stay, and world4Changed and recalc remain raised, so every pass
                // applies the same step again.
                bool decrease = !status.Inertia;
                // 回転量を読む前に下ろす(読んだ後に他スレッドで立ったフラグを消さないため)
                world4Changed = !decrease;

                // Each value is scaled by DG.PI1, and only XU is negated: a pending RotationXU of
                // 5 becomes RotateXU(−5 × DG.PI1). The planes are applied in the fixed order XU,
                // YU, XZ, YZ, XY, ZU, which matters when several are pending, because rotations in
                // planes that share an axis do not commute.
                if (status.RotationXU != 0)
                {
                    world.RotateXU(status.RotationXU * -DXManager.DG.PI1);
                    if (decrease) status.RotationXU = 0;
                }
                if (status.RotationYU != 0)
                {
                    world.RotateYU(status.RotationYU * DXManager.DG.PI1);
                    if (decrease) status.RotationYU = 0;
                }
                if (status.RotationXZ != 0)
                {
                    world.RotateXZ(status.RotationXZ * DXManager.DG.PI1);
                    if (decrease) status.RotationXZ = 0;
                }
                if (status.RotationYZ != 0)
                {
                    world.RotateYZ(status.RotationYZ * DXManager.DG.PI1);
                    if (decrease) status.RotationYZ = 0;
                }
                if (status.RotationXY != 0)
                {
                    world.RotateXY(status.RotationXY * DXManager.DG.PI1);
                    if (decrease) status.RotationXY = 0;
                }
                if (status.RotationZU != 0)
                {
                    world.RotateZU(status.RotationZU * DXManager.DG.PI1);
                    if (decrease) status.RotationZU = 0;
                }

                // Under inertia, recalc is raised again so the next pass turns the figure once
                // more without any new Status change.
                if (!decrease)
                {
                    recalc = true;
                }
            }

            // ビュー行列の設定
            if (view4Changed)
            {
                view4Changed = false;
                // Only this entry depends on WDepth; the default WDepth ≈ 6.15 gives ≈ 0.1625.
                view.r4c4 = 1.0f / status.WDepth;
            }

            // 変換
            polychoron.Transform(world, view);
        }

        /// <summary>描画する</summary>
        private void Draw()
        {
            // redraw is lowered before drawing, so a request raised during Draw causes another
            // frame.
            redraw = false;

            DXManager.DG.Begin();
            DXManager.DG.Clear(backColor);

            // Stereo draws the figure twice into the same frame, with the left and right views
            // that Reset3DView built while Stereo was on.
            if (status.Stereo)
            {
                DXManager.DG.SetView(ref left);
                polychoron.Draw();

                DXManager.DG.SetView(ref right);
                polychoron.Draw();
            }
            else
            {
                polychoron.Draw();
            }

            // The frame becomes visible only with Present, after End.
            DXManager.DG.End();
            DXManager.DG.Present();
        }

        private void RecalcColor()
        {
            // A lighting-only change recomputes colors without transforming the figure again.
            lightChanged = false;
            redraw = true;
            polychoron.RecalcColor();
        }

        /// <summary>3Dの世界の「とり方」のうち、スケーリングを再設定する</summary>
        private void Reset3DWorld()
        {
            world3Changed = false;
            // DrawSize scales the whole 3D world; projection and view depend on it through zDep,
            // so they are rebuilt as well.
            DXManager.DG.World = Matrix.Scaling(status.DrawSize);
            Reset3DProjection();
            redraw = true;
        }

        /// <summary>3Dの世界の「とり方」のうちプロジェクションを再設定する</summary>
        private void Reset3DProjection()
        {
            projectionChanged = false;
            // The near plane is ZLimit percent of zDep and the far plane is 2 × zDep. With the
            // defaults, zDep ≈ 909 gives near ≈ 91 and far ≈ 1818, and ZLimit 50 would move the
            // near plane to ≈ 455.
            float zDep = status.ZDepth * status.DrawSize;

            // ZParallel, which Status sets when ZDepthView is 0, chooses the orthographic
            // projection with the same clip distances.
            if (status.ZParallel)
            {
                DXManager.DG.Projection = MatrixUt.OrthoLH(
                    zDep / 100 * status.ZLimit, zDep * 2.0f
                );
            }
            else
            {
                DXManager.DG.Projection = MatrixUt.PerspectiveLH(
                    zDep, zDep / 100 * status.ZLimit, zDep * 2.0f
                );
            }
            // The view is rebuilt too, because the camera distance also depends on ZDepth and
            // DrawSize.
            Reset3DView();
        }

        /// <summary>3Dの世界の「とり方」のうちビューを設定しなおす</summary>
        private void Reset3DView()
        {
            viewChanged = false;

            if (!status.Stereo)
            {
                // The mono view's last argument is ZDepth × DrawSize, the same distance the stereo
                // views use.
                DXManager.DG.View = MatrixUt.LookAtLH(0, 0, 0, status.ZDepth * status.DrawSize);
            }
            else
            {
                // The eyes mirror each other: opposite Y rotation of StrAngle × DG.PI1 and
                // opposite slide of StrDistance. With the defaults, that is a rotation of 3 ×
                // DG.PI1 and a slide of ∓150 at a distance of ≈ 909.
                left = LookAndSlide(DXManager.DG.PI1 * status.StrAngle, status.ZDepth * status.DrawSize, -status.StrDistance);
                right = LookAndSlide(DXManager.DG.PI1 * -status.StrAngle, status.ZDepth * status.DrawSize, status.StrDistance);
            }

            redraw = true;
        }

        /// <summary>回転状態リセットする</summary>
        /// <remarks>これしかしてないけど、他の関数とのかねあいで状態更新が起こることがあるので別関数にしてる</remarks>
        public void Reset4DWorld()
        {
            // Only flags are raised, so the draw thread resets world during its own next Calc, on
            // the same thread that applies rotations.
            world4Reset = true;
            recalc = true;
        }


        private void status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on whichever thread set the property and only maps names to flags. Names not
            // listed, such as ZParallel, WParallel, Inertia, FilePath, Controlable, ZDepthView and
            // WDepthView, raise nothing, though ZDepthView arrives here again through the ZDepth
            // it sets.
            switch (e.PropertyName)
            {
                case "DrawSize":
                    world3Changed = true;
                    break;

                case "ZDepth":
                    projectionChanged =
                        lightChanged = true;
                    break;

                case "ZLimit":
                    projectionChanged = true;
                    break;

                case "Light":
                case "Shadow":
                    lightChanged = true;
                    break;

                case "Stereo":
                case "StrAngle":
                case "StrDistance":
                    viewChanged = true;
                    break;

                case "EdgeVisible":
                case "FaceVisible":
                case "Transparent":
                case "ClearRate":
                case "HyperBackVisible":
                    redraw = true;
                    break;

                case "Black":
                    backColor = status.Black ? DXManager.DG.BLACK : DXManager.DG.WHITE;
                    redraw = true;
                    break;

                // A rotation change re-runs Calc, which reads the pending amounts and, without
                // inertia, sets them back to zero.
                case "RotationXU":
                case "RotationXZ":
                case "RotationYU":
                case "RotationYZ":
                case "RotationXY":
                case "RotationZU":
                    world4Changed = true;
                    recalc = true;
                    break;

                case "WDepth":
                    view4Changed = true;
                    recalc = true;
                    break;

                case "FaceHoleSize":
                    holeSizeChanged = true;
                    recalc = true;
                    break;

                // These settings need a full Calc rather than only a redraw.
                case "CellInterval":
                case "WGraduation":
                    recalc = true;
                    break;
            }
        }

        /// <summary>
        /// Builds a camera turned about Y by −yRotate and placed at depth distance. The sideways
        /// slide is folded in so that, after the perspective divide, the whole image shifts by the
        /// same amount. With the rotated xr and zr, the matrix gives x' = xr + p·z' and z' = zr +
        /// distance, where p = xSlide / distance, so x'/z' = xr/z' + p. For the default right eye,
        /// xSlide 150 and distance ≈ 909 give p ≈ 0.165.
        /// </summary>
        private static Matrix LookAndSlide(float yRotate, float distance, float xSlide)
        {
            float si = (float)Math.Sin(-yRotate);
            float co = (float)Math.Cos(-yRotate);
            float p = xSlide / distance;

            return new Matrix(
                co - si * p, 0, -si, 0,
                0, 1, 0, 0,
                si + co * p, 0, co, 0,
                xSlide, 0, distance, 1
            );
        }
    }
}

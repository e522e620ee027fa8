/*
 * Holds each display setting and pending rotation as a property that raises PropertyChanged only
 * when its value actually changes; Model subscribes and turns each name into flags for its drawing
 * loop. Booleans are compared with XOR and the other types with !=. Setting ZDepthView or
 * WDepthView also derives ZDepth and ZParallel or WDepth and WParallel, and those raise their own
 * notifications. The rotation properties are pending amounts: the window adds to them, and
 * Model.Calc sets them back to zero unless Inertia is on.
 */
using System;
using System.ComponentModel;

namespace FourthView
{
    public class Status : INotifyPropertyChanged
    {
        #region プロパティ

        private string _filePath;
        /// <summary>
        /// The constructor writes several of these fields directly, so those assignments skip
        /// notification.
        /// </summary>
        private bool _stereo,
                     _edgeVisible,
                     _faceVisible,
                     _hyperBackVisible,
                     _wGraduation,
                     _wParallel,
                     _zParallel,
                     _controlable,
                     _transparent,
                     _black,
                     _inertia;

        /// <summary>
        /// The rotation fields hold pending, not total, rotation; Model applies them to its own 4D
        /// world matrix.
        /// </summary>
        private int _drawSize,
                    _faceHoleSize,
                    _zDepthView,
                    _wDepthView,
                    _strDistance,
                    _strAngle,
                    _zLimit,
                    _rotationXU,
                    _rotationYU,
                    _rotationXZ,
                    _rotationYZ,
                    _rotationXY,
                    _light,
                    _shadow,
                    _cellInterval;

        /// <summary>
        /// A float, because the Shift plus left drag feeds it fractional angles.
        /// </summary>
        private float _rotationZU;
        /// <summary>
        /// Filled by the ZDepthView and WDepthView setters.
        /// </summary>
        private float _zDepth, _wDepth;
        private Byte _clearRate;

        /// <summary>
        /// Each rotation's notification makes Model raise world4Changed and recalc; writing the
        /// current value again raises nothing, so adding 0 starts no work.
        /// </summary>
        public int RotationXU
        {
            get { return _rotationXU; }
            set
            {
                if (_rotationXU != value)
                {
                    _rotationXU = value;
                    this.OnPropertyChanged("RotationXU");
                }
            }
        }
        public int RotationYU
        {
            get { return _rotationYU; }
            set
            {
                if (_rotationYU != value)
                {
                    _rotationYU = value;
                    this.OnPropertyChanged("RotationYU");
                }
            }
        }
        public int RotationXZ
        {
            get { return _rotationXZ; }
            set
            {
                if (_rotationXZ != value)
                {
                    _rotationXZ = value;
                    this.OnPropertyChanged("RotationXZ");
                }
            }
        }
        public int RotationYZ
        {
            get { return _rotationYZ; }
            set
            {
                if (_rotationYZ != value)
                {
                    _rotationYZ = value;
                    this.OnPropertyChanged("RotationYZ");
                }
            }
        }
        public int RotationXY
        {
            get { return _rotationXY; }
            set
            {
                if (_rotationXY != value)
                {
                    _rotationXY = value;
                    this.OnPropertyChanged("RotationXY");
                }
            }
        }
        /// <summary>
        /// Compared with !=, so even a tiny fractional change notifies.
        /// </summary>
        public float RotationZU
        {
            get { return _rotationZU; }
            set
            {
                if (_rotationZU != value)
                {
                    _rotationZU = value;
                    this.OnPropertyChanged("RotationZU");
                }
            }
        }

        /// <summary>拡大率</summary>
        public int DrawSize
        {
            // Model rescales the 3D world from this and rebuilds projection and view; the default
            // is 80.
            get { return _drawSize; }
            set
            {
                if (_drawSize != value)
                {
                    _drawSize = value;
                    this.OnPropertyChanged("DrawSize");
                }
            }
        }

        /// <summary>実際のZ深度</summary>
        public float ZDepth
        {
            // Multiplied by DrawSize in Model to give the camera distance and the clip planes.
            get { return _zDepth; }
            set
            {
                if (_zDepth != value)
                {
                    _zDepth = value;
                    this.OnPropertyChanged("ZDepth");
                }
            }
        }

        /// <summary>実際のW深度</summary>
        public float WDepth
        {
            // Model writes 1 / WDepth into the r4c4 entry of its 4D view matrix.
            get { return _wDepth; }
            set
            {
                if (_wDepth != value)
                {
                    _wDepth = value;
                    this.OnPropertyChanged("WDepth");
                }
            }
        }

        /// <summary>デザイン的なZ深度、互換用</summary>
        public int ZDepthView
        {
            get { return _zDepthView; }
            set
            {
                if (_zDepthView != value)
                {
                    _zDepthView = value;
                    this.OnPropertyChanged("ZDepthView");

                    // ZParallel is true only at 0, and ZDepth = 250 / (ZDepthView + 2): 20 gives ≈
                    // 11.36, and 0 gives 125 together with parallel projection.
                    this.ZParallel = (_zDepthView == 0);
                    this.ZDepth = 250f / (_zDepthView + 2);
                }
            }
        }

        /// <summary>Ｚ視点で平行投影するか</summary>
        public bool ZParallel
        {
            get { return _zParallel; }
            set
            {
                // XOR is true exactly when the new value differs from the stored one.
                if (_zParallel ^ value)
                {
                    _zParallel = value;
                    this.OnPropertyChanged("ZParallel");
                }
            }
        }

        /// <summary>デザイン的なW深度、互換用</summary>
        public int WDepthView
        {
            get { return _wDepthView; }
            set
            {
                if (_wDepthView != value)
                {
                    _wDepthView = value;
                    this.OnPropertyChanged("WDepthView");
                    // WDepth = 80 / (WDepthView + 3): 10 gives ≈ 6.15, and 0 gives ≈ 26.67
                    // together with WParallel true, a name Model does not handle.
                    this.WDepth = 80f / (_wDepthView + 3);
                    this.WParallel = (_wDepthView == 0);
                }
            }
        }

        /// <summary>Ｗ視点で平行投影するか</summary>
        public bool WParallel
        {
            get { return _wParallel; }
            set
            {
                if (_wParallel ^ value)
                {
                    _wParallel = value;
                    this.OnPropertyChanged("WParallel");
                }
            }
        }

        /// <summary>ニアクリップ面の大きさ</summary>
        public int ZLimit
        {
            // Model uses this as a percentage of zDep for the near clip distance; the default 10
            // gives zDep / 10.
            get { return _zLimit; }
            set
            {
                if (_zLimit != value)
                {
                    _zLimit = value;
                    this.OnPropertyChanged("ZLimit");
                }
            }
        }

        /// <summary>背景が黒ならば真</summary>
        public bool Black
        {
            get { return _black; }
            set
            {
                // Model switches the clear color between DG.BLACK and DG.WHITE from this and
                // redraws.
                if (_black ^ value)
                {
                    _black = value;
                    this.OnPropertyChanged("Black");
                }
            }
        }

        /// <summary>ドラッグ後に慣性移動するならば真</summary>
        public bool Inertia
        {
            get { return _inertia; }
            set
            {
                // The window sets this on release; while true, Model.Calc reapplies the pending
                // rotations on every pass.
                if (_inertia ^ value)
                {
                    _inertia = value;
                    this.OnPropertyChanged("Inertia");
                }
            }
        }


        /// <summary>セルが透明であるなら真</summary>
        public bool Transparent
        {
            get { return _transparent; }
            set
            {
                if (_transparent ^ value)
                {
                    _transparent = value;
                    this.OnPropertyChanged("Transparent");
                }
            }
        }

        /// <summary>クリアレートの大きさ</summary>
        public Byte ClearRate
        {
            get { return _clearRate; }
            set
            {
                // A byte, so 0 to 255; the default is 120, and a change only triggers a redraw.
                if (_clearRate != value)
                {
                    _clearRate = value;
                    this.OnPropertyChanged("ClearRate");
                }
            }
        }

        /// <summary>セルの孔のパーセント表示の６分の１</summary>
        public int FaceHoleSize
        {
            get { return _faceHoleSize; }
            set
            {
                // A change makes Model rebuild the face holes before the next transform.
                if (_faceHoleSize != value)
                {
                    _faceHoleSize = value;
                    this.OnPropertyChanged("FaceHoleSize");
                }
            }
        }

        /// <summary>セル間の隙間の大きさ</summary>
        public int CellInterval
        {
            get { return _cellInterval; }
            set
            {
                // A change makes Model run a full Calc.
                if (_cellInterval != value)
                {
                    _cellInterval = value;
                    this.OnPropertyChanged("CellInterval");
                }
            }
        }

        /// <summary>ステレオ視ならば真</summary>
        public bool Stereo
        {
            get { return _stereo; }
            set
            {
                // Toggling rebuilds the camera; while on, each frame is drawn twice.
                if (_stereo ^ value)
                {
                    _stereo = value;
                    this.OnPropertyChanged("Stereo");
                }
            }
        }

        /// <summary>ステレオ視差の大きさ</summary>
        public int StrDistance
        {
            get { return _strDistance; }
            set
            {
                // Each eye is shifted by this amount in opposite directions; the default is 150.
                if (_strDistance != value)
                {
                    _strDistance = value;
                    this.OnPropertyChanged("StrDistance");
                }
            }
        }

        /// <summary>ステレオ視差の回転視差の大きさ</summary>
        public int StrAngle
        {
            get { return _strAngle; }
            set
            {
                // Each eye is turned about Y by this times DG.PI1, in opposite directions; the
                // default is 3.
                if (_strAngle != value)
                {
                    _strAngle = value;
                    this.OnPropertyChanged("StrAngle");
                }
            }
        }

        /// <summary>明るさの大きさ</summary>
        public int Light
        {
            get { return _light; }
            set
            {
                // Light and Shadow changes only make Model recompute colors.
                if (_light != value)
                {
                    _light = value;
                    this.OnPropertyChanged("Light");
                }
            }
        }

        /// <summary>陰の大きさ</summary>
        public int Shadow
        {
            get { return _shadow; }
            set
            {
                if (_shadow != value)
                {
                    _shadow = value;
                    this.OnPropertyChanged("Shadow");
                }
            }
        }

        /// <summary>単体の線表示ならば真</summary>
        public bool EdgeVisible
        {
            get { return _edgeVisible; }
            set
            {
                // EdgeVisible, FaceVisible and HyperBackVisible changes only trigger a redraw.
                if (_edgeVisible ^ value)
                {
                    _edgeVisible = value;
                    this.OnPropertyChanged("EdgeVisible");
                }
            }
        }

        /// <summary>単体面表示ならば真</summary>
        public bool FaceVisible
        {
            get { return _faceVisible; }
            set
            {
                if (_faceVisible ^ value)
                {
                    _faceVisible = value;
                    this.OnPropertyChanged("FaceVisible");
                }
            }
        }

        /// <summary>多様体外部の単体表示ならば真</summary>
        public bool HyperBackVisible
        {
            get { return _hyperBackVisible; }
            set
            {
                if (_hyperBackVisible ^ value)
                {
                    _hyperBackVisible = value;
                    this.OnPropertyChanged("HyperBackVisible");
                }
            }
        }

        /// <summary>W座標による濃淡を付けるならば真</summary>
        public bool WGraduation
        {
            get { return _wGraduation; }
            set
            {
                if (_wGraduation ^ value)
                {
                    _wGraduation = value;
                    this.OnPropertyChanged("WGraduation");
                }
            }
        }

        /// <summary>図形ファイルのパス</summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // String != compares contents, so setting the same path text again notifies
                // nothing.
                if (_filePath != value)
                {
                    _filePath = value;
                    this.OnPropertyChanged("FilePath");
                }
            }
        }

        public bool Controlable
        {
            get { return _controlable; }
            set
            {
                // Model.LoadFile clears this while it parses a file.
                if (_controlable ^ value)
                {
                    _controlable = value;
                    this.OnPropertyChanged("Controlable");
                }
            }
        }

        public bool RotateRequested
        {
            // Adds the five integer rotations and tests the float ZU on its own; the window reads
            // this on release to decide whether to start inertia. It is computed on each read and
            // raises no notification.
            get { return _rotationXU + _rotationXY + _rotationXZ + 
                         _rotationYU + _rotationYZ != 0 || _rotationZU != 0; }
        }
        #endregion

        #region プロパティ変更通知の実装

        /// <summary>
        /// The explicit event accessors over this field let OnPropertyChanged invoke the handlers
        /// directly.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>プロパティ変更通知イベント</summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this._propertyChanged += value; }
            remove { this._propertyChanged -= value; }
        }

        /// <summary>プロパティ変更通知イベントを発生させる</summary>
        /// <param name="propertyName">変更されたプロパティ名</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing happens; while the constructor runs nobody has
            // subscribed yet, so the setter calls there only store values and derive depths.
            if (_propertyChanged != null)
            {
                this._propertyChanged(
                    this, new PropertyChangedEventArgs(propertyName)
                );
            }
        }

        #endregion

        /// <summary>コンストラクタ</summary>
        public Status()
        {
            this.DrawSize = 80;
            this.FaceHoleSize = 0;
            // The fields start at 0, so these setters see a change and derive ZDepth ≈ 11.36 and
            // WDepth ≈ 6.15; assigning 0 here would derive nothing.
            this.ZDepthView = 20;
            this.WDepthView = 10;

            this.Stereo = false;
            this.StrDistance = 150;
            this.StrAngle = 3;

            this.EdgeVisible = false;
            this.FaceVisible = true;
            this.HyperBackVisible = false;
            this.WGraduation = false;

            this.Controlable = true;

            this.FilePath = "";
            // From here the fields are written directly, with no notification and no derived
            // values; Model reads them when it next needs them, for example ZLimit 10 for the near
            // plane.
            this._transparent = false;
            this._light = 80;
            this._shadow = 80;
            this._clearRate = 120;
            this._cellInterval = 0;
            this._black = true;
            this._zLimit = 10;
            this._inertia = false;
        }
    }

}

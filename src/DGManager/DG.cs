/*
 * Wraps one Direct3D 9 device in static state. Initialize fills the present parameters and creates
 * the device through CreateDevice, then SetRender sets the viewport, blending, sampling, the
 * shared vertex and index buffers, and the default view and projection. A frame runs Clear, Begin,
 * SetVertices or a draw call, End and Present; Present also waits out a lost device and resets it,
 * which re-runs SetRender. The draw methods and Present return silently before a device exists,
 * but Clear, Begin, End and the matrix members use the device unchecked, so Initialize must come
 * first.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;
using System.Windows.Forms;

namespace Zenvatro.DXManager
{
	/// <summary>
	/// DirectGraphics class
	/// </summary>
	public static class DG
	{
		#region Initialize and escape and reset, clear
		private static SharpDX.Direct3D9.Direct3D d3d = null;						// Direct3Dオブジェクト
		private static SharpDX.Direct3D9.Device device = null;						// Deviceオブジェクト

		private static SharpDX.Direct3D9.VertexBuffer vertexBuffer3D = null;		// 3Dの頂点バッファ管理
		private static SharpDX.Direct3D9.VertexDeclaration vertexDecl3D = null;		// 3Dの頂点宣言管理
		private static SharpDX.Direct3D9.IndexBuffer indexBuffer3D = null;			// 3Dのインデックスバッファ管理

		// Transform{ World, View, Projection}
		private static SharpDX.Matrix trans3D = SharpDX.Matrix.Identity;			// 3Dの変形行列{World}

		/// <summary>
		/// Width and height are stored before the device is made because SetRender sizes the
		/// viewport from them and MatrixUt.PerspectiveLH reads them through DG.Width and DG.Height.
		/// With syncro true, Present waits for the vertical refresh (PresentInterval.Default);
		/// false presents immediately. Returns false only when every creation attempt in
		/// CreateDevice fails.
		/// </summary>
		public static bool Initialize(IntPtr handle, int viewWidth, int viewHeight, bool syncro)
		{
			param = new PresentParameters();
			d3d = new SharpDX.Direct3D9.Direct3D();
			cFlags = ClearFlags.Target | ClearFlags.ZBuffer;
			width = viewWidth;
			height = viewHeight;

			param.AutoDepthStencilFormat = Format.D16;
			param.SwapEffect = SwapEffect.Discard;
			param.PresentationInterval = syncro ? PresentInterval.Default : PresentInterval.Immediate;
			param.EnableAutoDepthStencil = true;
			param.Windowed = true;

			// Device作成
			if (!CreateDevice(handle))
			{
				return false;
			}

			SetRender();

			return true;
		}

		/// <summary>
		/// ハードウェアT&Lでのデバイス初期化
		/// </summary>
		/// <param name="handle">対象の Handle</param>
		/// <returns>true を返せば問題なく初期化終了 false だと初期化に失敗してる</returns>
		private static bool CreateDevice(IntPtr handle)
		{
			// Tries four configurations in order and keeps the first that succeeds: hardware
			// device with hardware vertex processing, hardware with software processing, software
			// device with hardware processing, then software with software. The first three catch
			// only SharpDXException, so any other exception escapes; the last catches everything
			// and reports failure as false.
			try
			{
				device = new Device(d3d, 0, DeviceType.Hardware, handle,
									CreateFlags.HardwareVertexProcessing, param);
				return true;
			}
			catch (SharpDXException)
			{
			}

			try
			{
				device = new Device(d3d, 0, DeviceType.Hardware, handle,
									CreateFlags.SoftwareVertexProcessing, param);
				return true;
			}
			catch (SharpDXException)
			{
			}

			try
			{
				device = new Device(d3d, 0, DeviceType.Software, handle,
									CreateFlags.HardwareVertexProcessing, param);
				return true;
			}
			catch (SharpDXException)
			{
			}

			try
			{
				device = new Device(d3d, 0, DeviceType.Software, handle,
									CreateFlags.SoftwareVertexProcessing, param);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs after device creation and again after every reset, since a reset device loses its
		/// render states and transforms. Each buffer is disposed before it is replaced, so repeated
		/// calls do not keep the old ones alive.
		/// </summary>
		private static void SetRender()
		{
			// viewport
			SharpDX.Direct3D9.Viewport vp = new SharpDX.Direct3D9.Viewport();
			vp.X = 0;
			vp.Y = 0;
			vp.Width = width;
			vp.Height = height;
			vp.MinZ = 0.0f;
			vp.MaxZ = 1.0f;
			device.Viewport = vp;

			// 頂点カラーとテクスチャを組み合わせる. 頂点アルファだけに依存しては、
			// 背景と完全に同じでない限り,エッジが浮き上がって見える
			device.SetTextureStageState(0, TextureStage.AlphaOperation, TextureOperation.Modulate);
			device.SetTextureStageState(0, TextureStage.AlphaArg1, TextureArgument.Texture);
			device.SetTextureStageState(0, TextureStage.AlphaArg2, TextureArgument.Current);
			// 透かし描画をONにし、透過方法を指定
			device.SetRenderState(RenderState.AlphaBlendEnable, true);
			// With these factors the output is source × sourceAlpha + destination × (1 −
			// sourceAlpha), so an alpha of about half mixes the new color evenly with what is
			// already drawn.
			device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
			device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
			//デフォルトは「SourceAlpha - InverseSourceAlpha」
			device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
			// Zバッファを有効
			device.SetRenderState(RenderState.ZEnable, true);
			// カリングを無しに
			device.SetRenderState(RenderState.CullMode, Cull.None);
			// ライティングを無しに
			device.SetRenderState(RenderState.Lighting, false);

			// 拡大縮小したときのテクスチャの補完
			device.SetSamplerState(0, SamplerState.AddressU, TextureAddress.Wrap);
			device.SetSamplerState(0, SamplerState.AddressV, TextureAddress.Wrap);
			device.SetSamplerState(0, SamplerState.MaxAnisotropy, 16);
			device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Linear);
			device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Anisotropic);
			device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Anisotropic);

			// マウスカーソルを非表示（お疲れ)
			device.ShowCursor = false;

			// 頂点バッファを作る(作り直すときは前のものを解放する)
			vertexBuffer3D?.Dispose();
			// 256 * 5 * 16 = 20480 bytes, which at the 20-byte stride used in SetVertices holds
			// 1024 vertices.
			vertexBuffer3D = new VertexBuffer(device, 256 * 5 * 16, Usage.WriteOnly, VertexFormat.Texture0,
										  Pool.Managed);
			// 頂点フォーマットを指定
			var l = new VertexElement[]
			{
				new VertexElement(0 , 0, DeclarationType.Float4,   DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 16, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
				VertexElement.VertexDeclarationEnd
			};
			// The declaration reads a four-float position at byte 0 and a packed color at byte 16,
			// the same layout as Vertex4D, so arrays of that struct are copied into the buffer
			// unchanged.
			vertexDecl3D?.Dispose();
			vertexDecl3D = new VertexDeclaration(device, l);
			device.VertexDeclaration = vertexDecl3D;

			// インデックスバッファを作る
			indexBuffer3D?.Dispose();
			// 256 * 4 * 2 = 2048 bytes; the final true selects 16-bit indices, so the buffer holds
			// 1024 shorts, the element type DrawLines writes.
			indexBuffer3D = new IndexBuffer(device, 256 * 4 * 2, Usage.WriteOnly, Pool.Managed, true);
			device.Indices = indexBuffer3D;

			// World Matrix（初期値） 入れなくても動くけど念のため
			device.SetTransform(TransformState.World, SharpDX.Matrix.Identity);

			// レンズの向き
			device.SetTransform(TransformState.View, MatrixUt.LookAtLH(0, 0, 0, 600));

			// 遠近感(レンズの視野角)  第１params レンズとの距離、第２params 視野、第３params 描画可能な最大距離
			device.SetTransform(TransformState.Projection,
								MatrixUt.PerspectiveLH(600f, 60f, 6000f));

		}

		private static void Device_Lost()
		{
		}

		/// <summary>
		/// Resets with the parameters kept from Initialize, then re-applies every SetRender setting
		/// because the reset leaves the device without them.
		/// </summary>
		private static void Device_Reset()
		{
			device.Reset(param);
			SetRender();
		}

		/// <summary>
		/// 描画面を指定したカラーで塗りつぶす
		/// </summary>
		/// <param name="color">すべてのピクセルを塗り終えた際の最終色</param>
		public static void Clear(int color)
		{
			// The packed ARGB int (see the ARGB helpers and BLACK/WHITE) fills the target, depth
			// is reset to 1.0, the far plane, and stencil to 0.
			device.Clear(cFlags, new ColorBGRA(color), 1.0f, 0);
		}

		/// <summary>
		/// 描画開始
		/// </summary>
		public static void Begin()
		{
			device.BeginScene();
		}

		/// <summary>
		/// 描画終了 （DrawPrimitive, DrawIndexedPrimitive, DrawPrimitiveUP,
		/// DrawIndexedPrimitiveUP的なのを処理したら最後にこれ）
		/// </summary>
		public static void End()
		{
			device.EndScene();
		}

		/// <summary>
		///  変更先のインターフェースと DirectX デバイスのバックバッファの同期をとる
		/// </summary>
		public static void Present()
		{
			if (device == null)
			{
				return;
			}
			try
			{
				device.Present();
			}
			catch (SharpDXException)
			{
				// A failed Present is checked with TestCooperativeLevel. While the device is lost,
				// the loop polls every 16 ms until the result is DeviceNotReset, the state in
				// which Reset is allowed, so the call blocks until then.
				SharpDX.Result result = device.TestCooperativeLevel();
				if (result.Failure)
				{
					Device_Lost();
					while (result != (SharpDX.Result)SharpDX.Direct3D9.ResultCode.DeviceNotReset)
					{
						System.Threading.Thread.Sleep(16);
						result = device.TestCooperativeLevel();
					}
					Device_Reset();
				}
			}
		}

		/// <summary>
		///  Device解放
		/// </summary>
		public static void Dispose()
		{
			vertexBuffer3D?.Dispose();
			vertexDecl3D?.Dispose();
			indexBuffer3D?.Dispose();
			if (d3d != null)
			{
				d3d.Dispose();
			}
			if (device != null)
			{
				device.Dispose();
			}
		}

		#endregion

		#region 描画系

		public static void SetVertices(Vertex4D[] vertices)
		{
			if (device == null)
			{
				return;
			}
			// Lock(0, 0) maps the whole buffer and the array is written from its start, so it must
			// hold at most 1024 vertices. The 20-byte stride equals the size of Vertex4D.
			vertexBuffer3D.Lock(0, 0, LockFlags.None).WriteRange(vertices);
			vertexBuffer3D.Unlock();
			device.SetStreamSource(0, vertexBuffer3D, 0, 20);
		}

		public static void SetVertices(Vertex4D[] vertices, int count)
		{
			if (device == null)
			{
				return;
			}
			// Writes only the first count elements, so a larger reused array can feed a shorter
			// draw.
			vertexBuffer3D.Lock(0, 0, LockFlags.None).WriteRange(vertices, 0, count);
			vertexBuffer3D.Unlock();
			device.SetStreamSource(0, vertexBuffer3D, 0, 20);
		}

		public static void DrawLines(short[] indices, int count)
		{
			if (device == null)
			{
				return;
			}
			// The whole indices array is copied (at most 1024 shorts), but count is the number of
			// lines, so only the first 2 × count indices are drawn; count 3 draws the pairs 0–1,
			// 2–3 and 4–5.
			indexBuffer3D.Lock(0, 0, SharpDX.Direct3D9.LockFlags.None).WriteRange(indices);
			indexBuffer3D.Unlock();
			// 1000 は保険 その都度out of rangeしてしまっても 色変わるだけで落ちない
			device.DrawIndexedPrimitive(PrimitiveType.LineList, 0, 0, 1000, 0, count);
		}

		public static void DrawFan(Vertex4D[] vertices, int count)
		{
			if (device == null)
			{
				return;
			}
			// count is the number of triangles, and n fan triangles use n + 2 vertices, so count 4
			// uploads and draws 6 vertices. DrawStrip follows the same rule for strips.
			SetVertices(vertices, count + 2);
			device.DrawPrimitives(PrimitiveType.TriangleFan, 0, count);
		}

		public static void DrawStrip(Vertex4D[] vertices, int count)
		{
			if (device == null)
			{
				return;
			}
			SetVertices(vertices, count + 2);
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, count);
		}

		#endregion

		#region 行列系

		/// <summary>
		/// These properties and the Get, Set, Multiply and Initialize methods below go straight to
		/// the device transforms with no null check. The ref and out forms pass the 16-float matrix
		/// by reference instead of copying it.
		/// </summary>
		public static SharpDX.Matrix World
		{
			get
			{
				return device.GetTransform(TransformState.World);
			}
			set
			{
				device.SetTransform(TransformState.World, value);
			}
		}

		public static SharpDX.Matrix View
		{
			get
			{
				return device.GetTransform(TransformState.View);
			}
			set
			{
				device.SetTransform(TransformState.View, value);
			}
		}

		public static SharpDX.Matrix Projection
		{
			get
			{
				return device.GetTransform(TransformState.Projection);
			}
			set
			{
				device.SetTransform(TransformState.Projection, value);
			}
		}

		public static void GetWorld(out SharpDX.Matrix matrix)
		{
			matrix = device.GetTransform(TransformState.World);
		}

		public static void GetView(out SharpDX.Matrix matrix)
		{
			matrix = device.GetTransform(TransformState.View);
		}

		public static void GetProjection(out SharpDX.Matrix matrix)
		{
			matrix = device.GetTransform(TransformState.Projection);
		}

		public static void SetWorld(ref SharpDX.Matrix matrix)
		{
			device.SetTransform(TransformState.World, ref matrix);
		}

		public static void SetView(ref SharpDX.Matrix matrix)
		{
			device.SetTransform(TransformState.View, ref matrix);
		}

		public static void SetProjection(ref SharpDX.Matrix matrix)
		{
			device.SetTransform(TransformState.Projection, ref matrix);
		}

		/// <summary>
		/// MultiplyTransform puts the given matrix on the left of the stored one, so with row
		/// vectors the new matrix is applied before the existing transform.
		/// </summary>
		public static void MultiplyWorld(ref SharpDX.Matrix matrix)
		{
			device.MultiplyTransform(TransformState.World, ref matrix);
		}

		public static void MultiplyView(ref SharpDX.Matrix matrix)
		{
			device.MultiplyTransform(TransformState.View, ref matrix);
		}

		public static void MultiplyProjection(ref SharpDX.Matrix matrix)
		{
			device.MultiplyTransform(TransformState.Projection, ref matrix);
		}

		public static void MultiplyWorld(SharpDX.Matrix matrix)
		{
			device.MultiplyTransform(TransformState.World, ref matrix);
		}

		public static void MultiplyView(SharpDX.Matrix matrix)
		{
			device.MultiplyTransform(TransformState.View, ref matrix);
		}

		public static void MultiplyProjection(SharpDX.Matrix matrix)
		{
			device.MultiplyTransform(TransformState.Projection, ref matrix);
		}

		public static void InitializeWorld()
		{
			device.SetTransform(TransformState.World, SharpDX.Matrix.Identity);
		}

		public static void InitializeView()
		{
			device.SetTransform(TransformState.View, SharpDX.Matrix.Identity);
		}

		public static void InitializeProjection()
		{
			device.SetTransform(TransformState.Projection, SharpDX.Matrix.Identity);
		}

		#endregion

		#region フィールド

		/// <summary>
		/// BLACK is -1 &lt;&lt; 24, that is 0xFF000000: alpha 255 and no color. WHITE, -1, is
		/// 0xFFFFFFFF. PI180 holds π, PI360 2π, PI90 π/2 and PI1 π/180, the radians in one degree.
		/// </summary>
		public const int BLACK = -1 << 24;
		public const int WHITE = -1;
		public const float PI180 = (float)Math.PI;
		public const float PI360 = (float)(Math.PI * 2);
		public const float PI90 = (float)Math.PI / 2;
		public const float PI1 = (float)(Math.PI / 180);
		#endregion

		#region ユーティリティ
		/// <summary>
		/// Packs the channels as 0xAARRGGBB whatever the order of the OR terms; (255, 255, 0, 0)
		/// gives 0xFFFF0000, which as an int is negative.
		/// </summary>
		public static int ARGB(byte a, byte r, byte g, byte b)
		{
			return (int)((uint)a << 24 | (uint)b | (uint)g << 8 | (uint)r << 16);
		}

		/// <summary>
		/// White with the given alpha: the RGB bits stay all set, so ARGB(0x80) is 0x80FFFFFF.
		/// </summary>
		public static int ARGB(byte a)
		{
			return a << 24 | 0xffffff;
		}

		/// <summary>
		/// Keeps the low 24 color bits of BaseColor and replaces its alpha; (0x40, 0xFF123456)
		/// gives 0x40123456.
		/// </summary>
		public static int ARGB(byte a, int BaseColor)
		{
			return a << 24 | BaseColor & 0xffffff;
		}

		public static int ARGB(byte r, byte g, byte b)
		{
			return DG.BLACK | r << 16 | g << 8 | b;
		}

		public static int Width
		{
			get
			{
				return width;
			}
		}

		public static int Height
		{
			get
			{
				return height;
			}
		}

		/// <summary>
		/// Set only by Initialize, so Width, Height and the clear flags stay fixed afterward; param
		/// is passed again by Device_Reset.
		/// </summary>
		private static PresentParameters param;
		private static int width;
		private static int height;
		private static SharpDX.Direct3D9.ClearFlags cFlags;

		#endregion
	}
}

// STAND-IN for the Direct3D 9 renderer (SharpDX.Direct3D9), which NuGet does not serve.
// Only the types and members that DGManager's DG.cs calls. It draws no pixels: a Device is made
// without a window, keeps the World/View/Projection transforms, its buffers hold their bytes, and
// every scene from BeginScene to Present is recorded in Device.Presented (clear colour, and for each
// draw the primitive type and count with the vertices and indices then in the bound buffers).
// On Windows the real SharpDX.Direct3D9 4.0.1 takes its place.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SharpDX.Direct3D9
{
	public enum Format { D16 = 80 }
	public enum SwapEffect { Discard = 1 }
	public enum PresentInterval { Default = 0, Immediate = unchecked((int)0x80000000) }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum DeviceType { Hardware = 1, Software = 3 }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
	public enum TextureStage { AlphaOperation = 4, AlphaArg1 = 5, AlphaArg2 = 6 }
	public enum TextureOperation { Modulate = 4 }
	public enum TextureArgument { Current = 1, Texture = 2 }
	public enum RenderState { ZEnable = 7, SourceBlend = 19, DestinationBlend = 20, CullMode = 22, AlphaBlendEnable = 27, Lighting = 137, BlendOperation = 171 }
	public enum Blend { SourceAlpha = 5, InverseSourceAlpha = 6 }
	public enum BlendOperation { Add = 1 }
	public enum Cull { None = 1 }
	public enum SamplerState { AddressU = 1, AddressV = 2, MagFilter = 5, MinFilter = 6, MipFilter = 7, MaxAnisotropy = 10 }
	public enum TextureAddress { Wrap = 1 }
	public enum TextureFilter { Linear = 2, Anisotropic = 3 }
	public enum Usage { WriteOnly = 8 }
	public enum VertexFormat { Texture0 = 0 }
	public enum Pool { Managed = 1 }
	public enum DeclarationType { Float4 = 3, Color = 4, Unused = 17 }
	public enum DeclarationMethod { Default = 0 }
	public enum DeclarationUsage { Position = 0, Color = 10 }
	public enum LockFlags { None = 0 }
	public enum PrimitiveType { LineList = 2, TriangleStrip = 5, TriangleFan = 6 }
	public enum TransformState { View = 2, Projection = 3, World = 256 }

	public static class ResultCode
	{
		public static readonly Result DeviceNotReset = new Result(unchecked((int)0x88760869));
	}

	public struct PresentParameters
	{
		public Format AutoDepthStencilFormat;
		public SwapEffect SwapEffect;
		public PresentInterval PresentationInterval;
		public bool EnableAutoDepthStencil;
		public bool Windowed;
	}

	public struct Viewport
	{
		public int X, Y, Width, Height;
		public float MinZ, MaxZ;
	}

	public struct VertexElement
	{
		public static readonly VertexElement VertexDeclarationEnd = new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

		public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex) { }
	}

	public class Direct3D : DisposeBase
	{
		protected override void Dispose(bool disposing) { }
	}

	public class VertexDeclaration : DisposeBase
	{
		public VertexDeclaration(Device device, VertexElement[] elements) { }

		protected override void Dispose(bool disposing) { }
	}

	/// <summary>A buffer's bytes, which Lock hands out as a DataStream.</summary>
	public abstract class Resource : DisposeBase
	{
		internal readonly IntPtr Data;
		internal readonly int Size;

		protected Resource(int sizeInBytes)
		{
			Size = sizeInBytes;
			Data = Marshal.AllocHGlobal(sizeInBytes);
			Utilities.ClearMemory(Data, 0, sizeInBytes);
		}

		/// <summary>
		/// lockFlags is ignored and nothing is locked: the stream points straight at the buffer's
		/// memory, and Unlock does nothing, whereas Direct3D 9 locks the resource until Unlock.
		/// </summary>
		public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags)
		{
			return new DataStream(Data + offsetToLock, sizeToLock == 0 ? Size - offsetToLock : sizeToLock, true, true);
		}

		public void Unlock() { }

		protected override void Dispose(bool disposing) { Marshal.FreeHGlobal(Data); }
	}

	public class VertexBuffer : Resource
	{
		public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool) : base(sizeInBytes) { }
	}

	public class IndexBuffer : Resource
	{
		public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit) : base(sizeInBytes) { }
	}

	/// <summary>One draw call as it reached the device.</summary>
	public class DrawCall
	{
		public PrimitiveType Type;
		public int PrimitiveCount;
		/// <summary>The vertices read from the stream source: x, y, z, w and the colour.</summary>
		public Vector4[] Positions;
		public int[] Colors;
		/// <summary>The indices read from the index buffer (indexed draws only).</summary>
		public short[] Indices;
	}

	/// <summary>What was drawn between BeginScene and Present.</summary>
	public class Scene
	{
		public ColorBGRA ClearColor;
		public readonly List<DrawCall> Draws = new List<DrawCall>();
	}

	public class Device : DisposeBase
	{
		/// <summary>Each presented scene, in order.</summary>
		public static readonly BlockingCollection<Scene> Presented = new BlockingCollection<Scene>();

		/// <summary>The device made last.</summary>
		public static Device Current { get; private set; }

		private readonly Dictionary<TransformState, Matrix> transforms = new Dictionary<TransformState, Matrix>();
		private VertexBuffer stream;
		private int stride;
		private Scene scene = new Scene();

		/// <summary>
		/// Every argument is ignored and no device is created; unlike SharpDX, which creates a
		/// Direct3D 9 device for the window handle, this only sets Current.
		/// </summary>
		public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentationParameters)
		{
			Current = this;
		}

		public Viewport Viewport { get; set; }
		public bool ShowCursor { get; set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public IndexBuffer Indices { get; set; }

		public void SetTextureStageState(int stage, TextureStage type, TextureOperation value) { }
		public void SetTextureStageState(int stage, TextureStage type, TextureArgument value) { }
		public void SetRenderState(RenderState state, bool enable) { }
		public void SetRenderState<T>(RenderState state, T value) where T : struct { }
		public void SetSamplerState<T>(int sampler, SamplerState state, T value) where T : struct { }

		public void SetTransform(TransformState state, Matrix matrix) { SetTransform(state, ref matrix); }

		public void SetTransform(TransformState state, ref Matrix matrix)
		{
			lock (transforms) transforms[state] = matrix;
		}

		public Matrix GetTransform(TransformState state)
		{
			Matrix matrix;
			lock (transforms) return transforms.TryGetValue(state, out matrix) ? matrix : Matrix.Identity;
		}

		/// <summary>The given matrix times the current transform, as Direct3D 9 multiplies.</summary>
		public void MultiplyTransform(TransformState state, ref Matrix matrix)
		{
			var result = matrix * GetTransform(state);
			SetTransform(state, ref result);
		}

		public void Reset(params PresentParameters[] presentationParameters) { }

		/// <summary>
		/// Always Ok in this stub, so a lost device is never reported and Reset, which does nothing
		/// here, is never needed.
		/// </summary>
		public Result TestCooperativeLevel() { return Result.Ok; }

		/// <summary>
		/// Only the colour is recorded; unlike Direct3D 9, no target, depth or stencil buffer is
		/// cleared.
		/// </summary>
		public void Clear(ClearFlags clearFlags, ColorBGRA color, float zdepth, int stencil) { scene.ClearColor = color; }

		public void BeginScene() { scene = new Scene(); }

		public void EndScene() { }

		/// <summary>
		/// Queues the scene in Presented instead of showing a back buffer, then starts a fresh
		/// scene.
		/// </summary>
		public void Present()
		{
			Presented.Add(scene);
			scene = new Scene();
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes, int stride)
		{
			stream = streamData;
			this.stride = stride;
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
			Record(primitiveType, primitiveCount, startVertex, VertexCount(primitiveType, primitiveCount), null);
		}

		public void DrawIndexedPrimitive(PrimitiveType type, int baseVertexIndex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			var indices = new short[VertexCount(type, primCount)];
			Marshal.Copy(Indices.Data + startIndex * 2, indices, 0, indices.Length);
			Record(type, primCount, baseVertexIndex, indices.Length == 0 ? 0 : indices.Max() + 1, indices);
		}

		private static int VertexCount(PrimitiveType type, int primitiveCount)
		{
			return type == PrimitiveType.LineList ? primitiveCount * 2 : primitiveCount + 2;
		}

		private void Record(PrimitiveType type, int primitiveCount, int startVertex, int vertexCount, short[] indices)
		{
			var call = new DrawCall { Type = type, PrimitiveCount = primitiveCount, Indices = indices, Positions = new Vector4[vertexCount], Colors = new int[vertexCount] };
			for (int i = 0; i < vertexCount; i++)
			{
				IntPtr vertex = stream.Data + (startVertex + i) * stride;
				call.Positions[i] = Utilities.Read<Vector4>(vertex);
				call.Colors[i] = Marshal.ReadInt32(vertex, 16);
			}
			scene.Draws.Add(call);
		}

		protected override void Dispose(bool disposing) { }
	}
}

/*
 * Exercises surfaces allocated from a single context: plane layout, cropping, region copies,
 * memory conversion, interop, duplication and behaviour after disposal. xUnit creates a new
 * SurfaceTests for each test, so the constructor loads a factory and context for that test alone
 * and Dispose releases the context afterwards. Fill and Pixel write and read plane bytes through
 * the plane's native pointer, stepping rows by HPitch, which is how pixel data is traced across
 * copies and conversions.
 */
namespace AMF.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    public class SurfaceTests : IDisposable
    {
        /// <summary>
        /// Tests that call InitDX11 or Terminate change this context's state for the remaining
        /// steps of that test.
        /// </summary>
        private readonly AMFContext m_Context;

        public SurfaceTests()
        {
            AMFFactory factory;
            AMFLoader.Init(out factory);
            factory.CreateContext(out m_Context);
        }

        public void Dispose()
        {
            m_Context.Dispose();
        }

        /// <summary>
        /// Allocates in host memory and fails the test unless the result is OK, so callers always
        /// receive a surface.
        /// </summary>
        private AMFSurface Alloc(AMF_SURFACE_FORMAT format, int width, int height)
        {
            AMFSurface surface;
            Assert.Equal(AMF_RESULT.OK, m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, format, width, height, out surface));
            return surface;
        }

        /// <summary>
        /// Writes (seed + x + 7 * y) truncated to a byte over Width * PixelSizeInBytes bytes in
        /// each of Height rows. Offsets are ignored, so writing starts at the plane's first byte;
        /// for the 150-wide NV12 UV plane with 2-byte pixels that is 300 bytes per row.
        /// </summary>
        private static void Fill(AMFPlane plane, int seed)
        {
            for (int y = 0; y < plane.Height; y++)
                for (int x = 0; x < plane.Width * plane.PixelSizeInBytes; x++)
                    Marshal.WriteByte(plane.Native, y * plane.HPitch + x, (byte)(seed + x + 7 * y));
        }

        /// <summary>
        /// Reads the first byte of pixel (x, y) relative to the plane's crop offsets: row (OffsetY
        /// + y) times HPitch plus (OffsetX + x) times the pixel size.
        /// </summary>
        private static byte Pixel(AMFPlane plane, int x, int y)
        {
            return Marshal.ReadByte(plane.Native, (plane.OffsetY + y) * plane.HPitch + (plane.OffsetX + x) * plane.PixelSizeInBytes);
        }

        [Fact]
        public void Nv12PlanesAndPixelsReadBackThroughDuplicate()
        {
            AMFSurface surface = Alloc(AMF_SURFACE_FORMAT.NV12, 300, 100);
            Assert.Equal(AMF_SURFACE_FORMAT.NV12, surface.Format);
            Assert.Equal(2, surface.PlanesCount);
            Assert.Equal(AMF_MEMORY_TYPE.HOST, surface.MemoryType);
            Assert.Equal(AMF_DATA_TYPE.SURFACE, surface.DataType);
            Assert.True(surface.IsReusable);
            AMFPlane y = surface[0], uv = surface[AMF_PLANE_TYPE.UV];
            Assert.Equal(AMF_PLANE_TYPE.Y, y.Type);
            // A 300x100 Y plane has row pitch 512 and vertical pitch 112, so rows and height are
            // padded beyond the visible size.
            Assert.Equal(new[] { 1, 0, 0, 300, 100, 512, 112 }, new[] { y.PixelSizeInBytes, y.OffsetX, y.OffsetY, y.Width, y.Height, y.HPitch, y.VPitch });
            Assert.Equal(AMF_PLANE_TYPE.UV, surface.GetPlane(1).Type);
            // The UV plane is half size in each direction (150x50) with 2-byte pixels, so its byte
            // width of 300 matches the Y plane.
            Assert.Equal(new[] { 2, 150, 50, 512, 64 }, new[] { uv.PixelSizeInBytes, uv.Width, uv.Height, uv.HPitch, uv.VPitch });
            Assert.False(uv.IsTiled);
            // An out-of-range index and an absent plane type both give null rather than an error.
            Assert.Null(surface[2]);
            Assert.Null(surface.GetPlane(AMF_PLANE_TYPE.U));

            Fill(y, 1);
            Fill(uv, 2);
            AMFData data;
            Assert.Equal(AMF_RESULT.OK, surface.Duplicate(AMF_MEMORY_TYPE.UNKNOWN, out data));
            // Duplicate returns AMFData, so its handle is wrapped in an AMFSurface to reach the
            // planes.
            AMFSurface copy = new AMFSurface { Handle = data.Handle };
            Assert.Equal(AMF_MEMORY_TYPE.HOST, copy.MemoryType);
            // Traced from Fill: 1 + 299 + 7 * 99 = 993, which truncates to 225.
            Assert.Equal(unchecked((byte)(1 + 299 + 7 * 99)), Pixel(copy[0], 299, 99));
            // The UV row is read at byte 299, not pixel 299, because Fill indexed bytes: 2 + 299 +
            // 343 = 644, which truncates to 132.
            Assert.Equal(unchecked((byte)(2 + 299 + 7 * 49)), Marshal.ReadByte(copy[1].Native, 49 * copy[1].HPitch + 299));
            copy.Dispose();
            // Disposing a plane wrapper leaves the plane on the surface, so the count stays 2.
            y.Dispose();
            Assert.Equal(2, surface.PlanesCount);
            surface.Dispose();
        }

        [Fact]
        public void AllocSurfaceChecksFormatSizeAndMemoryType()
        {
            AMFSurface surface;
            // Unknown format, zero width, OpenCL memory, and DX11 memory before InitDX11 are each
            // refused with a distinct result; the out surface is null on failure.
            Assert.Equal(AMF_RESULT.INVALID_FORMAT, m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.UNKNOWN, 16, 16, out surface));
            Assert.Null(surface);
            Assert.Equal(AMF_RESULT.INVALID_ARG, m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.BGRA, 0, 16, out surface));
            Assert.Equal(AMF_RESULT.NOT_SUPPORTED, m_Context.AllocSurface(AMF_MEMORY_TYPE.OPENCL, AMF_SURFACE_FORMAT.BGRA, 16, 16, out surface));
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, m_Context.AllocSurface(AMF_MEMORY_TYPE.DX11, AMF_SURFACE_FORMAT.BGRA, 16, 16, out surface));
            m_Context.InitDX11();
            surface = Alloc(AMF_SURFACE_FORMAT.YUV420P, 64, 32);
            // YUV420P gives three planes in Y, U, V order.
            Assert.Equal(new[] { AMF_PLANE_TYPE.Y, AMF_PLANE_TYPE.U, AMF_PLANE_TYPE.V }, new[] { surface[0].Type, surface[1].Type, surface[2].Type });
            Assert.Equal(AMF_RESULT.OK, m_Context.AllocSurface(AMF_MEMORY_TYPE.DX11, AMF_SURFACE_FORMAT.RGBA_F16, 16, 16, out surface));
            Assert.Equal(AMF_MEMORY_TYPE.DX11, surface.MemoryType);
            Assert.Equal(AMF_PLANE_TYPE.PACKED, surface[0].Type);
            // RGBA_F16 is one packed plane of four 16-bit channels, hence 8 bytes per pixel.
            Assert.Equal(8, surface[0].PixelSizeInBytes);
            m_Context.Terminate();
            // Once Terminate has run, DX11 allocation fails as it did before InitDX11.
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, m_Context.AllocSurface(AMF_MEMORY_TYPE.DX11, AMF_SURFACE_FORMAT.BGRA, 16, 16, out surface));
        }

        [Fact]
        public void SetCropAndCopySurfaceRegion()
        {
            AMFSurface src = Alloc(AMF_SURFACE_FORMAT.NV12, 64, 32), dest = Alloc(AMF_SURFACE_FORMAT.NV12, 64, 32);
            // A crop at x 60 with width 8 would end at 68, past the 64-pixel width.
            Assert.Equal(AMF_RESULT.INVALID_ARG, src.SetCrop(60, 0, 8, 8));
            Assert.Equal(AMF_RESULT.OK, src.SetCrop(4, 2, 16, 8));
            AMFPlane uv = src[1];
            // The crop (4, 2, 16, 8) is halved into the NV12 UV plane, giving offset (2, 1) and
            // size 8x4.
            Assert.Equal(new[] { 2, 1, 8, 4 }, new[] { uv.OffsetX, uv.OffsetY, uv.Width, uv.Height });

            Fill(src[0], 3);
            // The arguments are destination (10, 20), source (4, 2) and size 16x8.
            Assert.Equal(AMF_RESULT.OK, src.CopySurfaceRegion(dest, 10, 20, 4, 2, 16, 8));
            // Source pixel (15, 7) inside the crop is absolute (19, 9); shifted by (10 - 4, 20 -
            // 2) it lands at column 25, row 27 of the uncropped destination.
            Assert.Equal(Pixel(src[0], 15, 7), Marshal.ReadByte(dest[0].Native, 27 * dest[0].HPitch + 25));
            // A destination x of 50 plus width 16 reaches 66, past 64.
            Assert.Equal(AMF_RESULT.INVALID_ARG, src.CopySurfaceRegion(dest, 50, 0, 0, 0, 16, 8));
            // The source and destination formats must match.
            Assert.Equal(AMF_RESULT.INVALID_FORMAT, src.CopySurfaceRegion(Alloc(AMF_SURFACE_FORMAT.BGRA, 64, 32), 0, 0, 0, 0, 8, 8));
        }

        [Fact]
        public void ConvertAndInterop()
        {
            AMFSurface surface = Alloc(AMF_SURFACE_FORMAT.GRAY8, 8, 8);
            Marshal.WriteByte(surface[0].Native, 5 * surface[0].HPitch + 3, 42);
            // Before InitDX11, Convert to DX11 reports NOT_INITIALIZED while Interop reports
            // NOT_SUPPORTED.
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, surface.Convert(AMF_MEMORY_TYPE.DX11));
            Assert.Equal(AMF_RESULT.NOT_SUPPORTED, surface.Interop(AMF_MEMORY_TYPE.DX11));
            Assert.Equal(AMF_RESULT.OK, surface.Convert(AMF_MEMORY_TYPE.HOST));
            m_Context.InitDX11();
            // Interop succeeds once DX11 is initialised but leaves the memory type as host; only
            // Convert changes it.
            Assert.Equal(AMF_RESULT.OK, surface.Interop(AMF_MEMORY_TYPE.DX11));
            Assert.Equal(AMF_MEMORY_TYPE.HOST, surface.MemoryType);
            Assert.Equal(AMF_RESULT.OK, surface.Convert(AMF_MEMORY_TYPE.DX11));
            Assert.Equal(AMF_MEMORY_TYPE.DX11, surface.MemoryType);
            // Byte 42 written at (3, 5) survives the conversion to DX11.
            Assert.Equal(42, Pixel(surface[0], 3, 5));
            Assert.Equal(AMF_RESULT.NOT_SUPPORTED, surface.Convert(AMF_MEMORY_TYPE.OPENGL));
            Assert.Equal(AMF_RESULT.NOT_SUPPORTED, surface.Interop(AMF_MEMORY_TYPE.VULKAN));
            Assert.Equal(AMF_RESULT.OK, surface.Interop(AMF_MEMORY_TYPE.HOST));
        }

        [Fact]
        public void PtsDurationAndFrameTypeCarryIntoDuplicate()
        {
            AMFSurface surface = Alloc(AMF_SURFACE_FORMAT.BGRA, 4, 4);
            Assert.Equal(AMF_FRAME_TYPE.PROGRESSIVE, surface.FrameType);
            // Frame type, pts, duration and a custom property are all changed from their defaults,
            // so each can be checked on the duplicate.
            surface.FrameType = AMF_FRAME_TYPE.INTERLEAVED_EVEN_FIRST;
            surface.pts = 1234;
            surface.Duration = 40;
            surface.SetProperty("tag", 1L);
            AMFData copy;
            // A DX11 duplicate before InitDX11 fails and leaves the out value null.
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, surface.Duplicate(AMF_MEMORY_TYPE.DX11, out copy));
            Assert.Null(copy);
            Assert.Equal(AMF_RESULT.OK, surface.Duplicate(AMF_MEMORY_TYPE.HOST, out copy));
            Assert.Equal(1234, copy.pts);
            Assert.Equal(40, copy.Duration);
            Assert.Equal(1L, copy["tag"]);
            Assert.Equal(AMF_FRAME_TYPE.INTERLEAVED_EVEN_FIRST, new AMFSurface { Handle = copy.Handle }.FrameType);
            copy.Dispose();
        }

        [Fact]
        public void DisposedSurfaceAnswersUnexpected()
        {
            AMFSurface surface = Alloc(AMF_SURFACE_FORMAT.NV12, 16, 16);
            surface.Dispose();
            // Dispose clears the handle; afterwards methods return UNEXPECTED and queries return 0
            // or null instead of throwing.
            Assert.Equal(IntPtr.Zero, surface.Handle);
            Assert.Equal(AMF_RESULT.UNEXPECTED, surface.SetCrop(0, 0, 4, 4));
            Assert.Equal(AMF_RESULT.UNEXPECTED, surface.Convert(AMF_MEMORY_TYPE.HOST));
            Assert.Equal(0, surface.PlanesCount);
            Assert.Null(surface[0]);
        }
    }
}

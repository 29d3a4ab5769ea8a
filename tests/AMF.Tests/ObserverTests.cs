/*
 * Tests how observers and release callbacks registered through the context, surfaces and buffers
 * are notified. One Recorder implements all three observer interfaces and logs each call with its
 * kind and pointer, so a test can check both which method fired and how often. The shared context
 * and a 64 by 48 byte block of host memory are made for each test, and the host-memory tests build
 * surfaces directly over that block.
 */
namespace AMF.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Xunit;

    public class ObserverTests : IDisposable
    {
        private readonly AMFFactory m_Factory;
        private readonly AMFContext m_Context;
        /// <summary>
        /// The block is large enough for a YUV420P layout with a pitch of 64 and 32 luma rows.
        /// </summary>
        private readonly IntPtr m_Memory = Marshal.AllocHGlobal(64 * 48);

        public ObserverTests()
        {
            AMFLoader.Init(out m_Factory);
            m_Factory.CreateContext(out m_Context);
        }

        public void Dispose()
        {
            // The context is disposed before the memory that host surfaces pointed into is freed.
            m_Context.Dispose();
            Marshal.FreeHGlobal(m_Memory);
        }

        /// <summary>
        /// One object behind all three observer interfaces, so each must reach its own method.
        /// </summary>
        private class Recorder : AMFPropertyStorageObserver, AMFSurfaceObserver, AMFBufferObserver
        {
            public readonly List<string> Heard = new List<string>();

            public void OnPropertyChanged(string name) { Heard.Add("property " + name); }
            public void OnSurfaceDataRelease(IntPtr pSurface) { Heard.Add("surface " + pSurface); }
            public void OnBufferDataRelease(IntPtr pBuffer) { Heard.Add("buffer " + pBuffer); }
        }

        [Fact]
        public void PropertyObserverHearsSetsUntilRemoved()
        {
            Recorder recorder = new Recorder();
            m_Context.AddObserver(recorder);
            // The second add of the same observer does not double the notifications: each set is
            // heard once.
            m_Context.AddObserver(recorder);
            m_Context.SetProperty("width", 64L);
            // Setting through the indexer notifies too.
            m_Context["name"] = "x";
            m_Context.RemoveObserver(recorder);
            // After removal, this set is not heard.
            m_Context.SetProperty("width", 32L);
            Assert.Equal(new[] { "property width", "property name" }, recorder.Heard);
        }

        [Fact]
        public void SurfaceObserverHearsConvertAndDispose()
        {
            Recorder recorder = new Recorder(), removed = new Recorder();
            AMFSurface surface;
            m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.NV12, 16, 16, out surface);
            // The expected entry is built from the handle while the wrapper still holds it.
            string heard = "surface " + surface.Handle;
            surface.AddObserver(recorder);
            surface.AddObserver(removed);
            surface.RemoveObserver(removed);
            m_Context.InitDX11();
            surface.Convert(AMF_MEMORY_TYPE.DX11);
            surface.Dispose();
            // Both Convert and Dispose release the surface data, so the remaining observer hears
            // the same surface twice and the removed one hears nothing.
            Assert.Equal(new[] { heard, heard }, recorder.Heard);
            Assert.Empty(removed.Heard);
        }

        [Fact]
        public void BufferObserverHearsRelease()
        {
            Recorder recorder = new Recorder();
            AMFComponent encoder;
            m_Factory.CreateComponent(m_Context, AMFVideoEncoder.VCE_AVC, out encoder);
            encoder.Init(AMF_SURFACE_FORMAT.GRAY8, 4, 4);
            AMFSurface surface;
            m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.GRAY8, 4, 4, out surface);
            encoder.SubmitInput(surface);
            AMFData data;
            encoder.QueryOutput(out data);
            AMFBuffer buffer = new AMFBuffer { Handle = data.Handle };
            buffer.AddObserver(recorder);
            // The expected text is taken before Dispose, which is what fires the single buffer
            // notification.
            string heard = "buffer " + buffer.Handle;
            buffer.Dispose();
            Assert.Equal(new[] { heard }, recorder.Heard);
            encoder.Dispose();
        }

        [Fact]
        public void DisposeGivesBackTheReferencesOfContextsAndComponents()
        {
            Recorder recorder = new Recorder();
            AMFContext holder;
            AMFComponent encoder;
            AMFSurface held, queued;
            m_Factory.CreateContext(out holder);
            m_Factory.CreateComponent(m_Context, AMFVideoEncoder.VCE_AVC, out encoder);
            encoder.Init(AMF_SURFACE_FORMAT.GRAY8, 4, 4);
            m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.GRAY8, 4, 4, out held);
            m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.GRAY8, 4, 4, out queued);
            held.AddObserver(recorder);
            queued.AddObserver(recorder);
            holder.SetProperty("surface", held);
            encoder.SubmitInput(queued);
            held.Dispose();
            queued.Dispose();
            // Disposing the wrappers alone releases neither surface: the holder's property keeps
            // held alive and the encoder's queue keeps queued alive.
            Assert.Empty(recorder.Heard);
            holder.Dispose();
            // Disposing the holder gives up held, and disposing the encoder then gives up queued.
            Assert.Single(recorder.Heard);
            encoder.Dispose();
            Assert.Equal(2, recorder.Heard.Count);
        }

        [Fact]
        public void ContextCallbacksReceiveTheTrackedWrapper()
        {
            List<AMFSurface> first = new List<AMFSurface>(), second = new List<AMFSurface>();
            OnSurfaceDataRelease toFirst = s => first.Add(s), toSecond = s => second.Add(s);
            AMFSurface tracked, other, disposed;
            // The arguments are format, width, height, pitch, vertical pitch, memory, out surface
            // and callback. Eight BGRA pixels need 32 of the 64 bytes in each row.
            Assert.Equal(AMF_RESULT.OK, m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.BGRA, 8, 8, 64, 8, m_Memory, out tracked, toFirst));
            // A surface over caller memory is not reusable.
            Assert.False(tracked.IsReusable);
            m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.BGRA, 8, 8, 64, 8, m_Memory, out other, toFirst);
            m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.BGRA, 8, 8, 64, 8, m_Memory, out disposed, toSecond);
            disposed.Dispose();
            m_Context.InitDX11();
            Assert.Equal(AMF_RESULT.OK, tracked.Convert(AMF_MEMORY_TYPE.DX11));
            // toFirst was passed twice and toSecond came with an already disposed surface, yet on
            // tracked's Convert each is called exactly once, and with the same tracked wrapper
            // instance.
            Assert.Same(tracked, Assert.Single(first));
            Assert.Same(tracked, Assert.Single(second));
            other.Dispose();
            tracked.Dispose();
        }

        [Fact]
        public void HostMemorySurfaceReadsTheCallersBytes()
        {
            // Each byte holds its row number in a 64-byte-wide layout, so reading a byte shows
            // which row it came from.
            for (int i = 0; i < 64 * 48; i++)
                Marshal.WriteByte(m_Memory, i, (byte)(i / 64));
            Recorder recorder = new Recorder();
            AMFSurface surface;
            Assert.Equal(AMF_RESULT.OK, m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.YUV420P, 60, 30, 64, 32, m_Memory, out surface));
            AMFPlane u = surface[AMF_PLANE_TYPE.U], v = surface[2];
            Assert.Equal(m_Memory, surface[0].Native);
            // For a 60x30 YUV420P frame with pitch 64 and 32 rows, each chroma plane is 30x15 with
            // half the pitch, 32, and half the rows, 16.
            Assert.Equal(new[] { 30, 15, 32, 16 }, new[] { u.Width, u.Height, u.HPitch, u.VPitch });
            // U starts after the 64 * 32 luma bytes, and V starts after U's 32 * 16 bytes.
            Assert.Equal(m_Memory + 64 * 32, u.Native);
            Assert.Equal(m_Memory + 64 * 32 + 32 * 16, v.Native);
            // U's first byte sits at offset 2048, which is row 32 of the fill pattern, so it reads
            // 32.
            Assert.Equal(32, Marshal.ReadByte(u.Native));
            surface.Dispose();

            // Passing an observer as the last argument registers it, and Dispose notifies it once.
            Assert.Equal(AMF_RESULT.OK, m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.GRAY8, 8, 8, 64, 8, m_Memory, out surface, recorder));
            string heard = "surface " + surface.Handle;
            surface.Dispose();
            Assert.Equal(new[] { heard }, recorder.Heard);
            // A null memory pointer gives INVALID_POINTER and a null surface.
            Assert.Equal(AMF_RESULT.INVALID_POINTER, m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.GRAY8, 8, 8, 64, 8, IntPtr.Zero, out surface));
            Assert.Null(surface);
            // A width of 65 does not fit in a pitch of 64, so the call fails with INVALID_ARG.
            Assert.Equal(AMF_RESULT.INVALID_ARG, m_Context.CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT.NV12, 65, 8, 64, 8, m_Memory, out surface));
        }
    }
}

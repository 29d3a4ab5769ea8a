/*
 * Tests the AVC encoder component through a fresh factory, context and encoder for each test.
 * Frame fills a host surface with a known byte pattern and Output wraps whatever QueryOutput
 * returns as a buffer. The tests cover passing visible pixels through to output, then the result
 * codes for each encoder state and for bad input, and finally how resizing a buffer keeps or drops
 * bytes.
 */
namespace AMF.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    public class EncoderTests : IDisposable
    {
        private readonly AMFFactory m_Factory;
        private readonly AMFContext m_Context;
        private readonly AMFComponent m_Encoder;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an uninitialized
        /// encoder.
        /// </summary>
        public EncoderTests()
        {
            AMFLoader.Init(out m_Factory);
            m_Factory.CreateContext(out m_Context);
            Assert.Equal(AMF_RESULT.OK, m_Factory.CreateComponent(m_Context, AMFVideoEncoder.VCE_AVC, out m_Encoder));
        }

        public void Dispose()
        {
            m_Encoder.Dispose();
            m_Context.Dispose();
        }

        /// <summary>
        /// Each visible byte gets seed + 16 * plane + 4 * row + column; bytes in the pitch padding
        /// are left as allocated. pts is set to the seed so each output can be matched to its
        /// frame.
        /// </summary>
        private AMFSurface Frame(AMF_SURFACE_FORMAT format, int width, int height, byte seed)
        {
            AMFSurface surface;
            m_Context.AllocSurface(AMF_MEMORY_TYPE.HOST, format, width, height, out surface);
            for (int i = 0; i < surface.PlanesCount; i++)
                for (int y = 0; y < surface[i].Height; y++)
                    for (int x = 0; x < surface[i].Width * surface[i].PixelSizeInBytes; x++)
                        Marshal.WriteByte(surface[i].Native, y * surface[i].HPitch + x, (byte)(seed + 16 * i + y * 4 + x));
            surface.pts = seed;
            surface.Duration = 10;
            return surface;
        }

        /// <summary>
        /// Asserts the expected result first, then wraps the returned data as a buffer, or returns
        /// null when there is none.
        /// </summary>
        private AMFBuffer Output(AMF_RESULT expected)
        {
            AMFData data;
            Assert.Equal(expected, m_Encoder.QueryOutput(out data));
            return data == null ? null : new AMFBuffer { Handle = data.Handle };
        }

        [Fact]
        public void TwoFramesGiveTwoBuffersOfTheirVisiblePixels()
        {
            Assert.Equal(AMF_RESULT.OK, m_Encoder.Init(AMF_SURFACE_FORMAT.NV12, 4, 2));
            // Before any input, the encoder has nothing to give and answers REPEAT with a null
            // output.
            Assert.Equal(AMF_RESULT.REPEAT, m_Encoder.QueryOutput(out AMFData none));
            Assert.Null(none);
            foreach (byte seed in new byte[] { 1, 100 })
            {
                AMFSurface frame = Frame(AMF_SURFACE_FORMAT.NV12, 4, 2, seed);
                Assert.Equal(AMF_RESULT.OK, m_Encoder.SubmitInput(frame));
                frame.Dispose();
            }
            // A null submission is accepted with OK.
            Assert.Equal(AMF_RESULT.OK, m_Encoder.SubmitInput(null));
            Assert.Equal(AMF_RESULT.OK, m_Encoder.Drain());
            foreach (byte seed in new byte[] { 1, 100 })
            {
                AMFBuffer buffer = Output(AMF_RESULT.OK);
                Assert.Equal(seed, buffer.pts);
                Assert.Equal(10, buffer.Duration);
                Assert.Equal(AMF_DATA_TYPE.BUFFER, buffer.DataType);
                Assert.Equal(AMF_MEMORY_TYPE.HOST, buffer.MemoryType);
                Assert.False(buffer.IsReusable);
                byte[] bytes = new byte[buffer.Size];
                Marshal.Copy(buffer.Native, bytes, 0, bytes.Length);
                // For a 4x2 NV12 frame, the luma rows give 0 to 7 and the single chroma row gives
                // 16 + x for x from 0 to 3, so the output holds exactly the visible bytes plus the
                // seed.
                byte[] expected = { 0, 1, 2, 3, 4, 5, 6, 7, 16, 17, 18, 19 };
                Assert.Equal(Array.ConvertAll(expected, b => (byte)(b + seed)), bytes);
                buffer.Dispose();
            }
            // Once both drained buffers have been read, the encoder answers EOF and accepts no
            // further input until Flush.
            Assert.Null(Output(AMF_RESULT.EOF));
            Assert.Equal(AMF_RESULT.EOF, m_Encoder.SubmitInput(Frame(AMF_SURFACE_FORMAT.NV12, 4, 2, 0)));
            // After Flush, queries go back to answering REPEAT instead of EOF.
            Assert.Equal(AMF_RESULT.OK, m_Encoder.Flush());
            Assert.Null(Output(AMF_RESULT.REPEAT));
            Assert.Equal(AMF_RESULT.OK, m_Encoder.Terminate());
        }

        [Fact]
        public void EncoderStatesAndInputChecks()
        {
            AMFSurface frame = Frame(AMF_SURFACE_FORMAT.NV12, 8, 8, 0);
            // The frame is 8x8, so before Init every call fails with NOT_INITIALIZED no matter
            // what the input is.
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, m_Encoder.SubmitInput(frame));
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, m_Encoder.ReInit(8, 8));
            Assert.Equal(AMF_RESULT.NOT_INITIALIZED, m_Encoder.Drain());
            // A zero width is refused and the encoder stays uninitialized, which lets the next
            // Init succeed.
            Assert.Equal(AMF_RESULT.INVALID_RESOLUTION, m_Encoder.Init(AMF_SURFACE_FORMAT.NV12, 0, 8));
            Assert.Equal(AMF_RESULT.OK, m_Encoder.Init(AMF_SURFACE_FORMAT.NV12, 16, 8));
            Assert.Equal(AMF_RESULT.ALREADY_INITIALIZED, m_Encoder.Init(AMF_SURFACE_FORMAT.NV12, 16, 8));
            // The 8x8 frame no longer matches the 16x8 resolution set by Init.
            Assert.Equal(AMF_RESULT.INVALID_RESOLUTION, m_Encoder.SubmitInput(frame));
            Assert.Equal(AMF_RESULT.INVALID_FORMAT, m_Encoder.SubmitInput(Frame(AMF_SURFACE_FORMAT.BGRA, 16, 8, 0)));

            Assert.Equal(AMF_RESULT.OK, m_Encoder.ReInit(8, 8));
            // With nothing queried, the encoder takes four frames and answers INPUT_FULL for the
            // fifth.
            for (int i = 0; i < 4; i++)
                Assert.Equal(AMF_RESULT.OK, m_Encoder.SubmitInput(frame));
            Assert.Equal(AMF_RESULT.INPUT_FULL, m_Encoder.SubmitInput(frame));
            // ReInit empties the queue as well, so no output is left afterwards.
            Assert.Equal(AMF_RESULT.OK, m_Encoder.ReInit(8, 8));
            Assert.Null(Output(AMF_RESULT.REPEAT));

            Assert.Equal(AMF_RESULT.OK, m_Encoder.Terminate());
            // After Terminate, the encoder answers queries as if it had never been initialized.
            Assert.Null(Output(AMF_RESULT.NOT_INITIALIZED));
            AMFComponent other;
            // An unsupported component name gives CODEC_NOT_SUPPORTED and leaves the out parameter
            // null.
            Assert.Equal(AMF_RESULT.CODEC_NOT_SUPPORTED, m_Factory.CreateComponent(m_Context, "AMFVideoDecoderUVD_H264", out other));
            Assert.Null(other);
        }

        [Fact]
        public void BufferSetSizeKeepsWhatFits()
        {
            // A 4x1 GRAY8 frame with seed 5 gives the bytes 5, 6, 7, 8.
            m_Encoder.Init(AMF_SURFACE_FORMAT.GRAY8, 4, 1);
            m_Encoder.SubmitInput(Frame(AMF_SURFACE_FORMAT.GRAY8, 4, 1, 5));
            AMFBuffer buffer = Output(AMF_RESULT.OK);
            buffer.Size = 2;
            Assert.Equal(2, buffer.Size);
            // After shrinking to 2, growing to 6 keeps 5 and 6 and zero-fills the rest, so the
            // dropped 7 and 8 do not come back.
            buffer.Size = 6;
            byte[] bytes = new byte[6];
            Marshal.Copy(buffer.Native, bytes, 0, 6);
            Assert.Equal(new byte[] { 5, 6, 0, 0, 0, 0 }, bytes);
            // A negative size is ignored and the size stays 6.
            buffer.Size = -1;
            Assert.Equal(6, buffer.Size);
        }
    }
}

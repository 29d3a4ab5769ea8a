/*
 * Reads a raw file of back-to-back NV12 frames, encodes them with the AVC encoder and writes every
 * output buffer to the output file, then prints the byte total. Main creates the factory, context
 * and encoder in that order. For each whole frame it allocates a host surface, copies the frame
 * into the surface's planes, submits it and collects any ready output through WriteOutputs. Once
 * the input runs out, Drain is called and WriteOutputs reads until the encoder answers EOF. Check
 * turns any non-OK result into an exception named after the call.
 */
namespace AMF.Example
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Encodes raw NV12 frames with the AVC video encoder and writes the output buffers to a file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example <input.nv12> <width> <height> <output>");
                return 2;
            }
            int width = int.Parse(args[1]), height = int.Parse(args[2]);
            // An NV12 frame has a full-size luma plane and one interleaved chroma plane at half
            // size, rounded up, with two bytes per sample. For example, width 5 and height 3 gives
            // 15 + 2 * 3 * 2 = 27 bytes.
            byte[] frame = new byte[width * height + 2 * ((width + 1) / 2) * ((height + 1) / 2)];

            AMFFactory factory;
            AMFContext context;
            AMFComponent encoder;
            Check(AMFLoader.Init(out factory), "AMFLoader.Init");
            Check(factory.CreateContext(out context), "CreateContext");
            Check(factory.CreateComponent(context, AMFVideoEncoder.VCE_AVC, out encoder), "CreateComponent");
            Check(encoder.Init(AMF_SURFACE_FORMAT.NV12, width, height), "Init");
            long total = 0;
            using (FileStream input = File.OpenRead(args[0]))
            using (FileStream output = File.Create(args[3]))
            {
                // With false as the third argument, ReadAtLeast returns a short count at the end
                // of the file. The loop stops there, so a trailing partial frame is never encoded.
                for (long pts = 0; input.ReadAtLeast(frame, frame.Length, false) == frame.Length; pts++)
                {
                    AMFSurface surface;
                    Check(context.AllocSurface(AMF_MEMORY_TYPE.HOST, AMF_SURFACE_FORMAT.NV12, width, height, out surface), "AllocSurface");
                    int offset = 0;
                    for (int i = 0; i < surface.PlanesCount; i++)
                    {
                        AMFPlane plane = surface[i];
                        int row = plane.Width * plane.PixelSizeInBytes;
                        // Rows are packed in the frame but lie HPitch bytes apart in the surface,
                        // so each row is copied on its own. Offset keeps running across planes, so
                        // the chroma bytes follow the luma bytes.
                        for (int y = 0; y < plane.Height; y++, offset += row)
                            Marshal.Copy(frame, offset, plane.Native + y * plane.HPitch, row);
                    }
                    surface.pts = pts;
                    Check(encoder.SubmitInput(surface), "SubmitInput");
                    surface.Dispose();
                    // REPEAT is the ordinary answer while no more output is ready.
                    total += WriteOutputs(encoder, output, AMF_RESULT.REPEAT);
                }
                Check(encoder.Drain(), "Drain");
                total += WriteOutputs(encoder, output, AMF_RESULT.EOF);
            }
            Console.WriteLine("total: " + total + " bytes");
            encoder.Terminate();
            encoder.Dispose();
            context.Terminate();
            context.Dispose();
            return 0;
        }

        /// <summary>
        /// Queries output until the encoder answers last, writing each buffer.
        /// </summary>
        private static long WriteOutputs(AMFComponent encoder, Stream output, AMF_RESULT last)
        {
            long written = 0;
            AMFData data;
            AMF_RESULT result;
            while ((result = encoder.QueryOutput(out data)) == AMF_RESULT.OK)
            {
                AMFBuffer buffer = new AMFBuffer { Handle = data.Handle };
                byte[] bytes = new byte[buffer.Size];
                Marshal.Copy(buffer.Native, bytes, 0, bytes.Length);
                output.Write(bytes, 0, bytes.Length);
                Console.WriteLine("pts " + buffer.pts + ": " + bytes.Length + " bytes");
                written += bytes.Length;
                buffer.Dispose();
            }
            // Only the expected stop code counts as success; any other result throws.
            Check(result == last ? AMF_RESULT.OK : result, "QueryOutput");
            return written;
        }

        private static void Check(AMF_RESULT result, string call)
        {
            if (result != AMF_RESULT.OK)
                throw new InvalidOperationException(call + ": " + result);
        }
    }
}

/*
 * Checks that the loader returns a factory, that the factory creates a context with a non-zero
 * native handle, and which DirectX versions the DX11 initialisation of a context accepts or
 * refuses.
 */
namespace AMF.Tests
{
    using System;
    using Xunit;

    public class StartTests
    {
        [Fact]
        public void InitHandsOutAFactoryThatMakesContexts()
        {
            AMFFactory factory;
            Assert.Equal(AMF_RESULT.OK, AMFLoader.Init(out factory));
            Assert.NotNull(factory);
            AMFContext context;
            Assert.Equal(AMF_RESULT.OK, factory.CreateContext(out context));
            Assert.NotEqual(IntPtr.Zero, context.Handle);
            context.Dispose();
        }

        [Fact]
        public void InitDX11AcceptsDX11VersionsOnly()
        {
            AMFFactory factory;
            AMFLoader.Init(out factory);
            AMFContext context;
            factory.CreateContext(out context);
            // InitDX11 is called several times on one context, and each call that names no version
            // or a DX11 version is expected to return OK.
            Assert.Equal(AMF_RESULT.OK, context.InitDX11());
            Assert.Equal(AMF_RESULT.OK, context.InitDX11(IntPtr.Zero));
            Assert.Equal(AMF_RESULT.OK, context.InitDX11(AMF_DX_VERSION.DX11_1));
            // DX9 and DX12 are refused with NOT_SUPPORTED, whether or not a device pointer is
            // passed.
            Assert.Equal(AMF_RESULT.NOT_SUPPORTED, context.InitDX11(IntPtr.Zero, AMF_DX_VERSION.DX9));
            Assert.Equal(AMF_RESULT.NOT_SUPPORTED, context.InitDX11(AMF_DX_VERSION.DX12));
            Assert.Equal(AMF_RESULT.OK, context.Terminate());
            context.Dispose();
        }
    }
}

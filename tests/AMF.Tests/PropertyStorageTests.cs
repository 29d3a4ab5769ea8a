/*
 * Tests the property storage behind a context: typed set and get round trips, errors for the wrong
 * type or a missing name, browsing by name and by index, the object indexer, and copying between
 * storages. Each test gets its own context from NewContext. Where a test needs a second storage,
 * it builds another context the same way and disposes it itself.
 */
namespace AMF.Tests
{
    using System;
    using Xunit;

    public class PropertyStorageTests : IDisposable
    {
        private readonly AMFContext m_Context;

        public PropertyStorageTests()
        {
            m_Context = NewContext();
        }

        public void Dispose()
        {
            m_Context.Dispose();
        }

        /// <summary>
        /// Results are not checked here, because the tests read only the storage.
        /// </summary>
        private static AMFContext NewContext()
        {
            AMFFactory factory;
            AMFLoader.Init(out factory);
            AMFContext context;
            factory.CreateContext(out context);
            return context;
        }

        [Fact]
        public void TypedPropertiesRoundTrip()
        {
            AMFContext other = NewContext();
            // A non-ASCII string must round-trip unchanged.
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("string", "héllo"));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("int64", 1L << 40));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("intptr", new IntPtr(0x1000)));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("rate", new AMFRate(30000, 1001)));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("size", new AMFSize(1920, 1080)));
            // Storing a context as an interface property keeps a native reference to it, which the
            // check on stored below depends on.
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("interface", other));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("float", 0.5f));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("bool", true));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("rect", new AMFRect(1, 2, 3, 4)));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("ratio", new AMFRatio(16, 9)));
            Assert.Equal(AMF_RESULT.OK, m_Context.SetProperty("point", new AMFPoint(-5, 7)));
            other.Dispose();

            string s; long l; IntPtr p; int i; AMFRate rate; AMFSize size; AMFInterface iface;
            float f; bool b; AMFRect rect; AMFRatio ratio; AMFPoint point;
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("string", out s));
            Assert.Equal("héllo", s);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("int64", out l));
            Assert.Equal(1L << 40, l);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("intptr", out p));
            Assert.Equal(new IntPtr(0x1000), p);
            // The same IntPtr property can also be read as an int, giving 0x1000.
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("intptr", out i));
            Assert.Equal(0x1000, i);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("rate", out rate));
            Assert.Equal(new AMFRate(30000, 1001), rate);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("size", out size));
            Assert.Equal(new AMFSize(1920, 1080), size);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("float", out f));
            Assert.Equal(0.5f, f);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("bool", out b));
            Assert.True(b);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("rect", out rect));
            Assert.Equal(new AMFRect(1, 2, 3, 4), rect);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("ratio", out ratio));
            Assert.Equal(new AMFRatio(16, 9), ratio);
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("point", out point));
            Assert.Equal(new AMFPoint(-5, 7), point);

            // The stored interface keeps the other context alive after its wrapper let go.
            Assert.Equal(AMF_RESULT.OK, m_Context.GetProperty("interface", out iface));
            // The raw handle is rewrapped so the stored context can be used as a property storage.
            AMFPropertyStorage stored = new AMFPropertyStorage { Handle = iface.Handle };
            Assert.Equal(AMF_RESULT.OK, stored.SetProperty("alive", true));
            Assert.True(stored.HasProperty("alive"));
            iface.Dispose();
        }

        [Fact]
        public void GetPropertyReportsWrongTypeAndAbsentName()
        {
            m_Context.SetProperty("name", 5L);
            string s; bool b; AMFInterface iface; AMFSize size;
            // Reading a 64-bit integer as a string, bool or interface gives INVALID_DATA_TYPE; for
            // the interface the out value is null.
            Assert.Equal(AMF_RESULT.INVALID_DATA_TYPE, m_Context.GetProperty("name", out s));
            Assert.Equal("", s);
            Assert.Equal(AMF_RESULT.INVALID_DATA_TYPE, m_Context.GetProperty("name", out b));
            Assert.Equal(AMF_RESULT.INVALID_DATA_TYPE, m_Context.GetProperty("name", out iface));
            Assert.Null(iface);
            // A missing name gives NOT_FOUND, while the string indexer returns null instead of
            // failing.
            Assert.Equal(AMF_RESULT.NOT_FOUND, m_Context.GetProperty("absent", out size));
            Assert.Null(m_Context["absent"]);
        }

        [Fact]
        public void BrowseByNameAndIndex()
        {
            m_Context.SetProperty("a", "text");
            m_Context.SetProperty("b", 2L);
            // Setting an existing name with another type replaces the value in place, so the count
            // stays 2 and a stays at index 0.
            m_Context.SetProperty("a", new AMFSize(3, 4));
            Assert.Equal(2, m_Context.Count);
            Assert.True(m_Context.HasProperty("b"));
            Assert.False(m_Context.HasProperty("c"));
            Assert.Equal("a", m_Context.GetPropertyName(0));
            Assert.Equal("b", m_Context.GetPropertyName(1));
            // An index past the end returns an empty name, while the integer indexer throws
            // IndexOutOfRangeException.
            Assert.Equal("", m_Context.GetPropertyName(2));
            Assert.Equal(new AMFSize(3, 4), m_Context[0]);
            Assert.Equal(2L, m_Context[1]);
            Assert.Equal(2L, m_Context["b"]);
            Assert.Throws<IndexOutOfRangeException>(() => m_Context[2]);
        }

        [Fact]
        public void IndexerSetterStoresEachType()
        {
            m_Context["s"] = "x";
            // An int stored through the indexer reads back as a long, 7L.
            m_Context["i"] = 7;
            m_Context["l"] = 8L;
            m_Context["f"] = 1.5f;
            m_Context["b"] = true;
            m_Context["rect"] = new AMFRect(0, 0, 2, 2);
            m_Context["point"] = new AMFPoint(1, 1);
            // An IntPtr also reads back as a long: 9 becomes 9L.
            m_Context["p"] = new IntPtr(9);
            Assert.Equal("x", m_Context["s"]);
            Assert.Equal(7L, m_Context["i"]);
            Assert.Equal(8L, m_Context["l"]);
            Assert.Equal(1.5f, m_Context["f"]);
            Assert.Equal(true, m_Context["b"]);
            Assert.Equal(new AMFRect(0, 0, 2, 2), m_Context["rect"]);
            Assert.Equal(new AMFPoint(1, 1), m_Context["point"]);
            Assert.Equal(9L, m_Context["p"]);
        }

        [Fact]
        public void AddToCopyToAndClear()
        {
            AMFContext dest = NewContext();
            m_Context.SetProperty("shared", 1L);
            m_Context.SetProperty("own", "src");
            dest.SetProperty("shared", 2L);
            dest.SetProperty("extra", true);

            // With false as the second argument, AddTo adds own but leaves dest's existing shared
            // at 2.
            Assert.Equal(AMF_RESULT.OK, m_Context.AddTo(dest, false));
            Assert.Equal(2L, dest["shared"]);
            Assert.Equal("src", dest["own"]);
            // The default overwrites, so shared becomes 1.
            Assert.Equal(AMF_RESULT.OK, m_Context.AddTo(dest));
            Assert.Equal(1L, dest["shared"]);
            Assert.Equal(AMF_RESULT.OK, m_Context.AddTo(dest, false, false));
            // Dest still holds its three names: shared, extra and own.
            Assert.Equal(3, dest.Count);

            // CopyTo replaces dest's contents, so extra is removed and only the source's two names
            // remain.
            Assert.Equal(AMF_RESULT.OK, m_Context.CopyTo(dest));
            Assert.Equal(2, dest.Count);
            Assert.False(dest.HasProperty("extra"));
            Assert.Equal(AMF_RESULT.OK, m_Context.CopyTo(dest, false));
            Assert.Equal("src", dest["own"]);

            // Clear empties only dest; the source keeps its two properties.
            Assert.Equal(AMF_RESULT.OK, dest.Clear());
            Assert.Equal(0, dest.Count);
            Assert.Equal(2, m_Context.Count);
            dest.Dispose();
        }
    }
}

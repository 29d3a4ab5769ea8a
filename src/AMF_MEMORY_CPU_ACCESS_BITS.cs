using System;

namespace AMF
{
    [Flags]
    public enum AMF_MEMORY_CPU_ACCESS_BITS : uint
    {
        /// <summary>
        /// The top bit is why the enum is uint. As an int it would be negative.
        /// </summary>
        DEFAULT = 0x80000000,    // default settings come from AMF Context GetCPUConnectType()
        /// <summary>
        /// HasFlag(NONE) is always true. Test it by equality.
        /// </summary>
        NONE = 0x00000000,
        READ = 0x00000001,    // Data needs to be optimized for CPU access
        WRITE = 0x00000002,
        LOCAL = 0x00000004,    // Local memory, not PCIE - makes data pinned
        PINNED = 0x00000008,    // Makes data pinned over PCIE

    }
}

namespace AMF
{
    public enum AMF_RESULT : int
    {
        /// <summary>
        /// Only OK is zero. Every other code is nonzero, so a `!= OK` check treats status codes
        /// such as EOF or REPEAT the same as errors.
        /// </summary>
        OK = 0,
        FAIL = 1, // Generic error
        UNEXPECTED = 2,
        ACCESS_DENIED = 3,
        INVALID_ARG = 4,
        OUT_OF_RANGE = 5,
        OUT_OF_MEMORY = 6,
        INVALID_POINTER = 7,
        NO_INTERFACE = 8,
        NOT_IMPLEMENTED = 9,
        NOT_SUPPORTED = 10,
        NOT_FOUND = 11,
        ALREADY_INITIALIZED = 12,
        NOT_INITIALIZED = 13,
        INVALID_FORMAT = 14,
        WRONG_STATE = 15,
        FILE_NOT_OPEN = 16,
        NO_DEVICE = 17,
        DIRECTX_FAILED = 18,
        OPENCL_FAILED = 19,
        GLX_FAILED = 20,
        XV_FAILED = 21,
        ALSA_FAILED = 22,
        /// <summary>
        /// EOF, REPEAT, INPUT_FULL and NEED_MORE_INPUT report stream state and are not generic
        /// failures. A caller that stops on any value other than OK will also stop on these.
        /// </summary>
        EOF = 23,
        REPEAT = 24,
        INPUT_FULL = 25,
        RESOLUTION_CHANGED = 26,
        RESOLUTION_UPDATED = 27,
        INVALID_DATA_TYPE = 28,  // returned by CPropertyStorageEx::GetProperty() when parameter data type doesn't match actual property data type
        INVALID_RESOLUTION = 29,  // returned by CPropertyStorageEx::SetProperty() when resolution is invalid (odd number, unsupported by HW, etc)
        CODEC_NOT_SUPPORTED = 30,  // HW does not support codec
        SURFACE_FORMAT_NOT_SUPPORTED = 31,  // HW does not support surface format
        SURFACE_MUST_BE_SHARED = 32,    // (for Global HMI) surface is not shareable
        DECODER_NOT_PRESENT = 33,  // Decoder component is not present
        DECODER_SURFACE_ALLOCATION_FAILED = 34,  // Decoder surface allocation failed
        DECODER_NO_FREE_SURFACES = 35,  // No free surfaces are available in the surface pool

        /// <summary>
        /// From here on the codes are numbered explicitly and in sequence. They must stay aligned
        /// with the native numbering, because a shift would report the wrong error.
        /// </summary>
        ENCODER_NOT_PRESENT = 36,
        DEM_ERROR = 37,
        DEM_PROPERTY_READONLY = 38,
        DEM_REMOTE_DISPLAY_CREATE_FAILED = 39,
        DEM_START_ENCODING_FAILED = 40,
        DEM_QUERY_OUTPUT_FAILED = 41,
        TAN_CLIPPING_WAS_REQUIRED = 42,
        TAN_UNSUPPORTED_VERSION = 43,

        NEED_MORE_INPUT = 44, // Returned from SoundEncode for compress drivers
    }
}

/*
 * A plain stand-in for the native video runtime (libamfrt64.so) and its GPU encoder, a host
 * and a device that these machines lack. It is not the runtime: it fills the function-table
 * slots that the C# wrappers in src/ read, with the numbers they use, and leaves the others
 * null. There is no GPU: a device is only recorded, and DX11 memory is host memory marked DX11.
 *
 * Every object but the factory starts with its function table, whose slot 0 is Acquire and
 * slot 1 Release; an object is freed when its count reaches 0. A variant is a 32-bit type tag
 * with its value at offset 8; strings are UTF-16 and handed back as malloc'd copies.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { OK = 0, INVALID_ARG = 4, OUT_OF_RANGE = 5, INVALID_POINTER = 7, NOT_SUPPORTED = 10,
       NOT_FOUND = 11, ALREADY_INITIALIZED = 12, NOT_INITIALIZED = 13, INVALID_FORMAT = 14,
       AMF_EOF = 23, REPEAT = 24, INPUT_FULL = 25, INVALID_DATA_TYPE = 28,
       INVALID_RESOLUTION = 29, CODEC_NOT_SUPPORTED = 30 };
enum { V_EMPTY, V_BOOL, V_INT64, V_DOUBLE, V_RECT, V_SIZE, V_POINT, V_RATE, V_RATIO, V_COLOR,
       V_STRING, V_WSTRING, V_INTERFACE };
enum { DX11_0 = 110, DX11_1 = 111 };
enum { HOST = 1, DX11 = 3 };
enum { BUFFER = 0, SURFACE = 1 };
enum { P_PACKED = 1, P_Y, P_UV, P_U, P_V };
enum { NV12 = 1, GRAY32 = 18 };
enum { MAX_QUEUE = 4 };

typedef uint16_t wchar16;
typedef int32_t (*RefFn)(void *);

typedef struct {
    int32_t type;
    union { int64_t i; char *s; wchar16 *ws; void *iface; int32_t rect[4]; } v;
} Variant;

typedef struct { wchar16 *name; Variant value; } Prop;

/* Observers are foreign objects whose table holds their one method at slot 0. */
typedef void (*ObserverFn)(void *, const void *);
typedef struct { void **items; int count; } Observers;

typedef struct Object Object;

typedef struct {
    void **vtbl;
    Object *surface;
    int32_t type, pixel, x, y, width, height, hpitch, vpitch, half;
    uint8_t *native;
} Plane;

/* One shape serves contexts, data objects and the encoder; each uses its own fields. */
struct Object {
    void **vtbl;
    int32_t refs;
    Prop *props;
    int nprops;
    Observers observers;    /* of the properties */
    int device;             /* context: InitDX11 succeeded */
    Object *context;        /* data: the context that made it, held */
    int32_t memtype, reusable;
    int64_t pts, duration;
    uint8_t *memory;        /* owned storage; NULL for the caller's memory */
    Observers data_observers;
    int32_t size;           /* buffer */
    int32_t format, width, height, frametype, nplanes;
    Plane planes[3];
    int initialized, draining, nqueue;  /* encoder, with its queued input */
    Object *queue[MAX_QUEUE];
};

static void destroy(Object *o);

static int32_t acquire(Object *o) { return ++o->refs; }

static int32_t release(Object *o)
{
    int32_t refs = --o->refs;
    if (refs == 0)
        destroy(o);
    return refs;
}

/* Acquire and Release of any object, through its own table. */
static int32_t call_ref(void *o, int slot) { return (*(RefFn **)o)[slot](o); }

static Object *new_object(void **vtbl)
{
    Object *o = calloc(1, sizeof *o);
    o->vtbl = vtbl;
    o->refs = 1;
    return o;
}

/* Adds an observer once. */
static void observe(Observers *l, void *observer)
{
    if (!observer)
        return;
    for (int i = 0; i < l->count; i++)
        if (l->items[i] == observer)
            return;
    l->items = realloc(l->items, (l->count + 1) * sizeof *l->items);
    l->items[l->count++] = observer;
}

static void unobserve(Observers *l, void *observer)
{
    for (int i = 0; i < l->count; i++)
        if (l->items[i] == observer) {
            memmove(l->items + i, l->items + i + 1, (--l->count - i) * sizeof *l->items);
            return;
        }
}

static void notify(Observers *l, const void *argument)
{
    for (int i = 0; i < l->count; i++)
        (*(ObserverFn **)l->items[i])[0](l->items[i], argument);
}

/* ---- UTF-16 strings and variants ---- */

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static wchar16 *wdup(const wchar16 *s)
{
    if (!s)
        return NULL;
    size_t size = (wlen(s) + 1) * sizeof *s;
    return memcpy(malloc(size), s, size);
}

static int wequal(const wchar16 *a, const wchar16 *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && !memcmp(a, b, n * sizeof *a);
}

static void variant_copy(Variant *dst, const Variant *src)
{
    *dst = *src;
    if (src->type == V_STRING && src->v.s)
        dst->v.s = strdup(src->v.s);
    else if (src->type == V_WSTRING)
        dst->v.ws = wdup(src->v.ws);
    else if (src->type == V_INTERFACE && src->v.iface)
        call_ref(src->v.iface, 0);
}

static void variant_clear(Variant *v)
{
    if (v->type == V_STRING)
        free(v->v.s);
    else if (v->type == V_WSTRING)
        free(v->v.ws);
    else if (v->type == V_INTERFACE && v->v.iface)
        call_ref(v->v.iface, 1);
    v->type = V_EMPTY;
}

/* ---- property storage, slots 3 to 10 ---- */

static int find_property(Object *o, const wchar16 *name)
{
    for (int i = 0; i < o->nprops; i++)
        if (wequal(o->props[i].name, name))
            return i;
    return -1;
}

/* Stores a copy, replacing the value of that name in place or appending. */
static void store(Object *o, const wchar16 *name, const Variant *value)
{
    Variant copy;
    variant_copy(&copy, value);
    int i = find_property(o, name);
    if (i < 0) {
        o->props = realloc(o->props, (o->nprops + 1) * sizeof *o->props);
        i = o->nprops++;
        o->props[i].name = wdup(name);
    } else {
        variant_clear(&o->props[i].value);
    }
    o->props[i].value = copy;
    notify(&o->observers, o->props[i].name);
}

static int32_t set_property(Object *o, const wchar16 *name, Variant value)
{
    if (!name)
        return INVALID_POINTER;
    store(o, name, &value);
    return OK;
}

static int32_t get_property(Object *o, const wchar16 *name, Variant *value)
{
    int i = name ? find_property(o, name) : -1;
    if (i < 0)
        return NOT_FOUND;
    variant_copy(value, &o->props[i].value);
    return OK;
}

static int32_t has_property(Object *o, const wchar16 *name)
{
    return name && find_property(o, name) >= 0;
}

static int32_t get_property_count(Object *o) { return o->nprops; }

/* Writes the name, cut to fit size characters with its terminator, and a copy of the value. */
static int32_t get_property_at(Object *o, int32_t index, wchar16 *name, int32_t size, Variant *value)
{
    if (index < 0 || index >= o->nprops)
        return OUT_OF_RANGE;
    Prop *p = &o->props[index];
    if (size > 0) {
        size_t n = wlen(p->name);
        if (n > (size_t)size - 1)
            n = size - 1;
        memcpy(name, p->name, n * sizeof *name);
        name[n] = 0;
    }
    variant_copy(value, &p->value);
    return OK;
}

static int32_t clear(Object *o)
{
    for (int i = 0; i < o->nprops; i++) {
        variant_clear(&o->props[i].value);
        free(o->props[i].name);
    }
    o->nprops = 0;
    return OK;
}

/* Copies every property into dest; where overwrite is 0, dest keeps its own value. */
static int32_t add_to(Object *o, Object *dest, int32_t overwrite, int32_t deep)
{
    (void)deep;
    if (!dest)
        return INVALID_POINTER;
    for (int i = 0; i < o->nprops; i++)
        if (overwrite || find_property(dest, o->props[i].name) < 0)
            store(dest, o->props[i].name, &o->props[i].value);
    return OK;
}

static int32_t copy_to(Object *o, Object *dest, int32_t deep)
{
    if (!dest)
        return INVALID_POINTER;
    if (dest != o)
        clear(dest);
    return add_to(o, dest, 1, deep);
}

static void add_observer(Object *o, void *observer) { observe(&o->observers, observer); }
static void remove_observer(Object *o, void *observer) { unobserve(&o->observers, observer); }

#define STORAGE_SLOTS \
    [0] = acquire, [1] = release, [3] = set_property, [4] = get_property, \
    [5] = has_property, [6] = get_property_count, [7] = get_property_at, [8] = clear, \
    [9] = add_to, [10] = copy_to, [11] = add_observer, [12] = remove_observer

/* ---- data, slots 13 to 22 ---- */

static void *surface_vtbl[33], *plane_vtbl[13], *buffer_vtbl[28];

static int half(int v) { return (v + 1) / 2; }
static int align(int v, int a) { return (v + a - 1) / a * a; }

/* The planes of each format: their types, bytes per pixel, and which are half size. */
#define PACKED(bytes) { 1, { P_PACKED }, { bytes }, { 0 } }
static const struct { int n, type[3], pixel[3], half[3]; } layouts[GRAY32 + 1] = {
    [1] = { 2, { P_Y, P_UV }, { 1, 2 }, { 0, 1 } },             /* NV12 */
    [2] = { 3, { P_Y, P_V, P_U }, { 1, 1, 1 }, { 0, 1, 1 } },    /* YV12 */
    [3] = PACKED(4), [4] = PACKED(4), [5] = PACKED(4), [6] = PACKED(1),
    [7] = { 3, { P_Y, P_U, P_V }, { 1, 1, 1 }, { 0, 1, 1 } },    /* YUV420P */
    [8] = PACKED(2), [9] = PACKED(2),
    [10] = { 2, { P_Y, P_UV }, { 2, 4 }, { 0, 1 } },            /* P010 */
    [11] = PACKED(8), [12] = PACKED(2), [13] = PACKED(4), [14] = PACKED(4), [15] = PACKED(4),
    [16] = PACKED(4), [17] = PACKED(8), [18] = PACKED(4),
};

static int valid_format(int32_t format) { return format >= NV12 && format <= GRAY32; }

/* HOST always; DX11 where the context has a device. */
static int32_t check_memtype(Object *context, int32_t type)
{
    if (type == HOST)
        return OK;
    if (type != DX11)
        return NOT_SUPPORTED;
    return context && context->device ? OK : NOT_INITIALIZED;
}

static Object *new_data(void **vtbl, Object *context, int32_t memtype)
{
    Object *o = new_object(vtbl);
    o->context = context;
    if (context)
        acquire(context);
    o->memtype = memtype;
    return o;
}

/* Every plane's visible rectangle; half planes take half of it. */
static void crop(Object *s, int x, int y, int width, int height)
{
    for (int i = 0; i < s->nplanes; i++) {
        Plane *p = &s->planes[i];
        p->x = p->half ? x / 2 : x;
        p->y = p->half ? y / 2 : y;
        p->width = p->half ? half(width) : width;
        p->height = p->half ? half(height) : height;
    }
}

/*
 * A surface over data with the given pitches of its first plane, each later plane following
 * the one before; without data, new zeroed storage with pitches rounded up to 256 bytes and
 * 16 rows.
 */
static Object *new_surface(Object *context, int32_t memtype, int32_t format, int32_t width,
                           int32_t height, uint8_t *data, int32_t hpitch, int32_t vpitch)
{
    Object *s = new_data(surface_vtbl, context, memtype);
    s->format = format;
    s->width = width;
    s->height = height;
    s->nplanes = layouts[format].n;
    s->reusable = !data;
    size_t total = 0;
    for (int i = 0; i < s->nplanes; i++) {
        Plane *p = &s->planes[i];
        p->vtbl = plane_vtbl;
        p->surface = s;
        p->type = layouts[format].type[i];
        p->pixel = layouts[format].pixel[i];
        p->half = layouts[format].half[i];
        if (data) {
            p->hpitch = hpitch * p->pixel / s->planes[0].pixel / (p->half ? 2 : 1);
            p->vpitch = p->half ? half(vpitch) : vpitch;
        } else {
            p->hpitch = align((p->half ? half(width) : width) * p->pixel, 256);
            p->vpitch = align(p->half ? half(height) : height, 16);
        }
        total += (size_t)p->hpitch * p->vpitch;
    }
    if (!data)
        data = s->memory = calloc(total, 1);
    for (int i = 0; i < s->nplanes; i++) {
        s->planes[i].native = data;
        data += (size_t)s->planes[i].hpitch * s->planes[i].vpitch;
    }
    crop(s, 0, 0, width, height);
    return s;
}

static int fits(Object *s, int x, int y, int width, int height)
{
    return x >= 0 && y >= 0 && width >= 1 && height >= 1 && x + width <= s->width &&
           y + height <= s->height;
}

/* Copies a rectangle of every plane, in the surface's full coordinates. */
static void copy_pixels(Object *src, Object *dst, int dstx, int dsty, int srcx, int srcy,
                        int width, int height)
{
    for (int i = 0; i < src->nplanes; i++) {
        Plane *s = &src->planes[i], *d = &dst->planes[i];
        int f = s->half ? 2 : 1, rows = (height + f - 1) / f;
        size_t bytes = (size_t)(width + f - 1) / f * s->pixel;
        for (int r = 0; r < rows; r++)
            memcpy(d->native + (size_t)(dsty / f + r) * d->hpitch + (size_t)dstx / f * d->pixel,
                   s->native + (size_t)(srcy / f + r) * s->hpitch + (size_t)srcx / f * s->pixel,
                   bytes);
    }
}

static Object *new_buffer(Object *context, int32_t memtype, int32_t size)
{
    Object *b = new_data(buffer_vtbl, context, memtype);
    b->size = size;
    b->memory = calloc(size ? size : 1, 1);
    return b;
}

/* A new object of the same kind and size in storage of type, holding the same bytes. */
static Object *copy_data(Object *o, int32_t type)
{
    if (o->vtbl != surface_vtbl) {
        Object *b = new_buffer(o->context, type, o->size);
        memcpy(b->memory, o->memory, o->size);
        return b;
    }
    Object *d = new_surface(o->context, type, o->format, o->width, o->height, NULL, 0, 0);
    copy_pixels(o, d, 0, 0, 0, 0, o->width, o->height);
    return d;
}

/* Releases the data, then tells every observer of it. */
static void release_storage(Object *o)
{
    free(o->memory);
    o->memory = NULL;
    notify(&o->data_observers, o);
}

static void add_data_observer(Object *o, void *observer) { observe(&o->data_observers, observer); }
static void remove_data_observer(Object *o, void *observer) { unobserve(&o->data_observers, observer); }

static int32_t get_memory_type(Object *o) { return o->memtype; }

static int32_t duplicate(Object *o, int32_t type, Object **data)
{
    *data = NULL;
    if (type == 0)
        type = o->memtype;
    int32_t result = check_memtype(o->context, type);
    if (result != OK)
        return result;
    Object *d = copy_data(o, type);
    for (int i = 0; i < o->nplanes; i++) {
        Plane *p = &d->planes[i], *q = &o->planes[i];
        p->x = q->x, p->y = q->y, p->width = q->width, p->height = q->height;
    }
    d->frametype = o->frametype;
    d->pts = o->pts;
    d->duration = o->duration;
    add_to(o, d, 1, 1);
    *data = d;
    return OK;
}

/* Moves the pixels into new storage of type, then releases the old storage. */
static int32_t convert(Object *o, int32_t type)
{
    if (type == o->memtype)
        return OK;
    int32_t result = check_memtype(o->context, type);
    if (result != OK)
        return result;
    Object *d = copy_data(o, type);
    release_storage(o);
    for (int i = 0; i < o->nplanes; i++) {
        Plane *p = &o->planes[i], *q = &d->planes[i];
        p->native = q->native, p->hpitch = q->hpitch, p->vpitch = q->vpitch;
    }
    o->memory = d->memory;
    d->memory = NULL;
    release(d);
    o->memtype = type;
    return OK;
}

static int32_t interop(Object *o, int32_t type)
{
    return type == o->memtype || check_memtype(o->context, type) == OK ? OK : NOT_SUPPORTED;
}

static int32_t get_data_type(Object *o) { return o->vtbl == surface_vtbl ? SURFACE : BUFFER; }
static int32_t is_reusable(Object *o) { return o->reusable; }
static void set_pts(Object *o, int64_t pts) { o->pts = pts; }
static int64_t get_pts(Object *o) { return o->pts; }
static void set_duration(Object *o, int64_t duration) { o->duration = duration; }
static int64_t get_duration(Object *o) { return o->duration; }

#define DATA_SLOTS STORAGE_SLOTS, \
    [13] = get_memory_type, [14] = duplicate, [15] = convert, [16] = interop, \
    [17] = get_data_type, [18] = is_reusable, [19] = set_pts, [20] = get_pts, \
    [21] = set_duration, [22] = get_duration

/* ---- surfaces, slots 23 to 30, and their planes ---- */

static int32_t get_format(Object *s) { return s->format; }
static int32_t get_planes_count(Object *s) { return s->nplanes; }

static Plane *get_plane_at(Object *s, int32_t index)
{
    return index >= 0 && index < s->nplanes ? &s->planes[index] : NULL;
}

static Plane *get_plane(Object *s, int32_t type)
{
    for (int i = 0; i < s->nplanes; i++)
        if (s->planes[i].type == type)
            return &s->planes[i];
    return NULL;
}

static int32_t get_frame_type(Object *s) { return s->frametype; }
static void set_frame_type(Object *s, int32_t type) { s->frametype = type; }

static int32_t set_crop(Object *s, int32_t x, int32_t y, int32_t width, int32_t height)
{
    if (!fits(s, x, y, width, height))
        return INVALID_ARG;
    crop(s, x, y, width, height);
    return OK;
}

static int32_t copy_surface_region(Object *s, Object *dest, int32_t dstx, int32_t dsty,
                                   int32_t srcx, int32_t srcy, int32_t width, int32_t height)
{
    if (!dest)
        return INVALID_POINTER;
    if (dest->format != s->format)
        return INVALID_FORMAT;
    if (!fits(s, srcx, srcy, width, height) || !fits(dest, dstx, dsty, width, height))
        return INVALID_ARG;
    copy_pixels(s, dest, dstx, dsty, srcx, srcy, width, height);
    return OK;
}

static void *surface_vtbl[33] = {
    DATA_SLOTS, [23] = get_format, [24] = get_planes_count, [25] = get_plane_at,
    [26] = get_plane, [27] = get_frame_type, [28] = set_frame_type, [29] = set_crop,
    [30] = copy_surface_region, [31] = add_data_observer, [32] = remove_data_observer,
};

/* A plane lives in its surface, and its references are the surface's. */
static int32_t plane_acquire(Plane *p) { return acquire(p->surface); }
static int32_t plane_release(Plane *p) { return release(p->surface); }
static int32_t plane_type(Plane *p) { return p->type; }
static uint8_t *plane_native(Plane *p) { return p->native; }
static int32_t plane_pixel(Plane *p) { return p->pixel; }
static int32_t plane_x(Plane *p) { return p->x; }
static int32_t plane_y(Plane *p) { return p->y; }
static int32_t plane_width(Plane *p) { return p->width; }
static int32_t plane_height(Plane *p) { return p->height; }
static int32_t plane_hpitch(Plane *p) { return p->hpitch; }
static int32_t plane_vpitch(Plane *p) { return p->vpitch; }
static int32_t plane_tiled(Plane *p) { (void)p; return 0; }

static void *plane_vtbl[13] = {
    plane_acquire, plane_release, NULL, plane_type, plane_native, plane_pixel, plane_x, plane_y,
    plane_width, plane_height, plane_hpitch, plane_vpitch, plane_tiled,
};

/* ---- buffers, slots 23 to 25 ---- */

/* Keeps the contents that fit; new bytes are zero. */
static int32_t set_size(Object *b, int32_t size)
{
    if (size < 0)
        return INVALID_ARG;
    b->memory = realloc(b->memory, size ? size : 1);
    if (size > b->size)
        memset(b->memory + b->size, 0, size - b->size);
    b->size = size;
    return OK;
}

static int32_t get_size(Object *b) { return b->size; }
static uint8_t *get_native(Object *b) { return b->memory; }

static void *buffer_vtbl[28] = {
    DATA_SLOTS, [23] = set_size, [24] = get_size, [25] = get_native, [26] = add_data_observer,
    [27] = remove_data_observer,
};

/*
 * ---- the encoder, component slots 17 to 23 ----
 * There is no GPU encoder: the stream is the raw visible pixels of each input, plane after
 * plane, row by row.
 */

static void drop_queue(Object *e)
{
    while (e->nqueue)
        release(e->queue[--e->nqueue]);
}

static int32_t encoder_init(Object *e, int32_t format, int32_t width, int32_t height)
{
    if (e->initialized)
        return ALREADY_INITIALIZED;
    if (!valid_format(format))
        return INVALID_FORMAT;
    if (width < 1 || height < 1)
        return INVALID_RESOLUTION;
    e->initialized = 1;
    e->format = format;
    e->width = width;
    e->height = height;
    return OK;
}

/* Keeps the format; drops queued input and ends draining. */
static int32_t encoder_reinit(Object *e, int32_t width, int32_t height)
{
    if (!e->initialized)
        return NOT_INITIALIZED;
    if (width < 1 || height < 1)
        return INVALID_RESOLUTION;
    drop_queue(e);
    e->draining = 0;
    e->width = width;
    e->height = height;
    return OK;
}

static int32_t encoder_terminate(Object *e)
{
    drop_queue(e);
    e->initialized = e->draining = 0;
    return OK;
}

static int32_t encoder_drain(Object *e)
{
    if (!e->initialized)
        return NOT_INITIALIZED;
    e->draining = 1;
    return OK;
}

static int32_t encoder_flush(Object *e)
{
    drop_queue(e);
    e->draining = 0;
    return OK;
}

/* Null data is a valid input and queues nothing. */
static int32_t submit_input(Object *e, Object *data)
{
    if (!e->initialized)
        return NOT_INITIALIZED;
    if (!data)
        return OK;
    if (e->draining)
        return AMF_EOF;
    if (data->vtbl != surface_vtbl)
        return INVALID_DATA_TYPE;
    if (data->format != e->format)
        return INVALID_FORMAT;
    if (data->width != e->width || data->height != e->height)
        return INVALID_RESOLUTION;
    if (e->nqueue == MAX_QUEUE)
        return INPUT_FULL;
    acquire(data);
    e->queue[e->nqueue++] = data;
    return OK;
}

static int32_t query_output(Object *e, Object **data)
{
    *data = NULL;
    if (!e->initialized)
        return NOT_INITIALIZED;
    if (!e->nqueue)
        return e->draining ? AMF_EOF : REPEAT;
    Object *in = e->queue[0];
    memmove(e->queue, e->queue + 1, --e->nqueue * sizeof *e->queue);
    int32_t size = 0;
    for (int i = 0; i < in->nplanes; i++)
        size += in->planes[i].width * in->planes[i].pixel * in->planes[i].height;
    Object *b = new_buffer(e->context, HOST, size);
    uint8_t *out = b->memory;
    for (int i = 0; i < in->nplanes; i++) {
        Plane *p = &in->planes[i];
        size_t row = (size_t)p->width * p->pixel;
        for (int r = 0; r < p->height; r++, out += row)
            memcpy(out, p->native + (size_t)(p->y + r) * p->hpitch + (size_t)p->x * p->pixel, row);
    }
    b->pts = in->pts;
    b->duration = in->duration;
    release(in);
    *data = b;
    return OK;
}

static void *encoder_vtbl[24] = {
    STORAGE_SLOTS, [17] = encoder_init, [18] = encoder_reinit, [19] = encoder_terminate,
    [20] = encoder_drain, [21] = encoder_flush, [22] = submit_input, [23] = query_output,
};

/* ---- context ---- */

static int32_t terminate_context(Object *c)
{
    c->device = 0;
    return OK;
}

/* A null device asks the runtime for its own; either way the stand-in only records it. */
static int32_t init_dx11(Object *c, void *device, int32_t version)
{
    (void)device;
    if (version != DX11_0 && version != DX11_1)
        return NOT_SUPPORTED;
    c->device = 1;
    return OK;
}

/* HOST always, DX11 after InitDX11; planes by format, pitches padded. */
static int32_t alloc_surface(Object *c, int32_t type, int32_t format, int32_t width,
                             int32_t height, Object **surface)
{
    *surface = NULL;
    int32_t result = check_memtype(c, type);
    if (result != OK)
        return result;
    if (!valid_format(format))
        return INVALID_FORMAT;
    if (width < 1 || height < 1)
        return INVALID_ARG;
    *surface = new_surface(c, type, format, width, height, NULL, 0, 0);
    return OK;
}

/* Wraps the caller's memory without copying and never frees it; observer watches the surface. */
static int32_t create_surface_from_host_native(Object *c, int32_t format, int32_t width,
                                               int32_t height, int32_t hpitch, int32_t vpitch,
                                               uint8_t *data, Object **surface, void *observer)
{
    *surface = NULL;
    if (!valid_format(format))
        return INVALID_FORMAT;
    if (!data)
        return INVALID_POINTER;
    if (width < 1 || height < 1 || hpitch < width * layouts[format].pixel[0] || vpitch < height)
        return INVALID_ARG;
    *surface = new_surface(c, HOST, format, width, height, data, hpitch, vpitch);
    observe(&(*surface)->data_observers, observer);
    return OK;
}

static void *context_vtbl[48] = {
    STORAGE_SLOTS, [13] = terminate_context, [18] = init_dx11, [44] = alloc_surface,
    [47] = create_surface_from_host_native,
};

static void destroy(Object *o)
{
    drop_queue(o);
    release_storage(o);
    clear(o);
    free(o->props);
    free(o->observers.items);
    free(o->data_observers.items);
    if (o->context)
        release(o->context);
    free(o);
}

/* ---- factory and entry point ---- */

static int32_t create_context(void *factory, Object **context)
{
    (void)factory;
    *context = new_object(context_vtbl);
    return OK;
}

static int wequal_ascii(const wchar16 *w, const char *a)
{
    while (*a && *w == (unsigned char)*a)
        w++, a++;
    return !*w && !*a;
}

/* The one component is the AVC video encoder. */
static int32_t create_component(void *factory, Object *context, const wchar16 *id, Object **component)
{
    (void)factory;
    *component = NULL;
    if (!id || !wequal_ascii(id, "AMFVideoEncoderVCE_AVC"))
        return CODEC_NOT_SUPPORTED;
    *component = new_data(encoder_vtbl, context, 0);
    return OK;
}

static void *factory_vtbl[2] = { create_context, create_component };
static struct { void **vtbl; } factory = { factory_vtbl };

int32_t AMFInit(int64_t version, void **ppFactory)
{
    (void)version;
    *ppFactory = &factory;
    return OK;
}

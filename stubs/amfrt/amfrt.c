/*
 * A plain stand-in for the native video runtime (libamfrt64.so) and its GPU encoder, a host
 * and a device that these machines lack. It is not the runtime: it fills the function-table
 * slots that the C# wrappers in src/ read, with the numbers they use, and leaves the others
 * null. There is no GPU: a device is only recorded.
 *
 * Every object but the factory starts with its function table, whose slot 0 is Acquire and
 * slot 1 Release; an object is freed when its count reaches 0. A variant is a 32-bit type tag
 * with its value at offset 8; strings are UTF-16 and handed back as malloc'd copies.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { OK = 0, INVALID_ARG = 4, OUT_OF_RANGE = 5, INVALID_POINTER = 7, NOT_SUPPORTED = 10,
       NOT_FOUND = 11, CODEC_NOT_SUPPORTED = 30 };
enum { V_EMPTY, V_BOOL, V_INT64, V_DOUBLE, V_RECT, V_SIZE, V_POINT, V_RATE, V_RATIO, V_COLOR,
       V_STRING, V_WSTRING, V_INTERFACE };
enum { DX11_0 = 110, DX11_1 = 111 };

typedef uint16_t wchar16;
typedef int32_t (*RefFn)(void *);

typedef struct {
    int32_t type;
    union { int64_t i; char *s; wchar16 *ws; void *iface; int32_t rect[4]; } v;
} Variant;

typedef struct { wchar16 *name; Variant value; } Prop;

typedef struct Object Object;
struct Object {
    void **vtbl;
    int32_t refs;
    Prop *props;
    int nprops;
    int device;             /* context: InitDX11 succeeded */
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

#define STORAGE_SLOTS \
    [0] = acquire, [1] = release, [3] = set_property, [4] = get_property, \
    [5] = has_property, [6] = get_property_count, [7] = get_property_at, [8] = clear, \
    [9] = add_to, [10] = copy_to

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

static void *context_vtbl[48] = { STORAGE_SLOTS, [13] = terminate_context, [18] = init_dx11 };

static void destroy(Object *o)
{
    clear(o);
    free(o->props);
    free(o);
}

/* ---- factory and entry point ---- */

static int32_t create_context(void *factory, Object **context)
{
    (void)factory;
    *context = new_object(context_vtbl);
    return OK;
}

static int32_t create_component(void *factory, Object *context, const wchar16 *id, Object **component)
{
    (void)factory, (void)context, (void)id;
    *component = NULL;
    return CODEC_NOT_SUPPORTED;
}

static void *factory_vtbl[2] = { create_context, create_component };
static struct { void **vtbl; } factory = { factory_vtbl };

int32_t AMFInit(int64_t version, void **ppFactory)
{
    (void)version;
    *ppFactory = &factory;
    return OK;
}

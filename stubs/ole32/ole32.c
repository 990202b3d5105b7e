/*
 * Stand-in for the COM host (Windows ole32) under mono, where no COM server such as Excel exists.
 * mono creates a COM object from its CLSID (Activator.CreateInstance of Type.GetTypeFromCLSID)
 * through ole32's CoCreateInstance; without a library of that name the whole process aborts. This
 * CoCreateInstance hands out a bare IUnknown that answers no other interface, so the caller's cast
 * to its interface fails with InvalidCastException inside its own try (XlsxFile: "Microsoft Excel
 * nicht installiert"). Built as libole32.so into the output folder (ole32.targets).
 */
#include <stdint.h>
#include <stdlib.h>

typedef struct Unknown Unknown;
typedef struct
{
    int32_t (*QueryInterface)(Unknown *self, const void *iid, void **ppv);
    uint32_t (*AddRef)(Unknown *self);
    uint32_t (*Release)(Unknown *self);
} UnknownVtbl;
struct Unknown
{
    const UnknownVtbl *vtbl;
    uint32_t refs;
};

#define S_OK 0
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)

/* Answers no interface at all: every cast of the object fails. */
static int32_t QueryInterface(Unknown *self, const void *iid, void **ppv)
{
    *ppv = NULL;
    return E_NOINTERFACE;
}

static uint32_t AddRef(Unknown *self)
{
    return ++self->refs;
}

static uint32_t Release(Unknown *self)
{
    uint32_t refs = --self->refs;
    if (refs == 0)
    {
        free(self);
    }
    return refs;
}

static const UnknownVtbl vtbl = { QueryInterface, AddRef, Release };

/* Every CLSID gets a new bare object with one reference for the caller. */
int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **ppv)
{
    Unknown *obj = malloc(sizeof *obj);
    if (obj == NULL)
    {
        *ppv = NULL;
        return E_OUTOFMEMORY;
    }
    obj->vtbl = &vtbl;
    obj->refs = 1;
    *ppv = obj;
    return S_OK;
}

/* Stand-in for the Win32 calls that PersistLibrary imports (kernel32's GlobalAlloc and GlobalFree,
 * ole32's CreateStreamOnHGlobal), for Linux where Windows has none. PersistLibrary.dll.config maps
 * both DLL names to this library; on Windows the system's own DLLs take its place.
 * A handle is a movable block that grows as the stream writes to it; the stream is a COM IStream
 * over it (IUnknown, Read, Write, Seek and Stat; the other slots stay empty). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK					0
#define E_NOINTERFACE			((int)0x80004002)
#define E_OUTOFMEMORY			((int)0x8007000E)
#define STG_E_INVALIDFUNCTION	((int)0x80030001)

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef struct { unsigned char *data; uint64_t size; } Block;
typedef struct { void **vtbl; int refs; Block *block; uint64_t pos; int deleteOnRelease; } Stream;
typedef struct { void *pwcsName; uint32_t type; uint64_t cbSize; uint32_t times[6]; uint32_t grfMode, grfLocksSupported; GUID clsid; uint32_t grfStateBits, reserved; } STATSTG;

static const GUID IID_IUnknown			= { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_ISequentialStream	= { 0x0c733a30, 0x2a1c, 0x11ce, { 0xad, 0xe5, 0x00, 0xaa, 0x00, 0x44, 0x77, 0x3d } };
static const GUID IID_IStream			= { 0x0000000c, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

void *GlobalAlloc(unsigned flags, size_t bytes)
{
	Block *b = calloc(1, sizeof(Block));
	if (b && bytes && (b->data = calloc(1, bytes)))
		b->size = bytes;
	return b;
}

void *GlobalFree(void *hMem)
{
	Block *b = hMem;
	if (b) { free(b->data); free(b); }
	return NULL;
}

static int QueryInterface(Stream *s, const GUID *iid, void **ppv)
{
	if (memcmp(iid, &IID_IUnknown, 16) && memcmp(iid, &IID_ISequentialStream, 16) && memcmp(iid, &IID_IStream, 16))
	{
		*ppv = NULL;
		return E_NOINTERFACE;
	}
	__atomic_add_fetch(&s->refs, 1, __ATOMIC_SEQ_CST);
	*ppv = s;
	return S_OK;
}

static unsigned AddRef(Stream *s) { return __atomic_add_fetch(&s->refs, 1, __ATOMIC_SEQ_CST); }

static unsigned Release(Stream *s)
{
	int refs = __atomic_sub_fetch(&s->refs, 1, __ATOMIC_SEQ_CST);
	if (refs) return refs;
	if (s->deleteOnRelease) GlobalFree(s->block);
	free(s);
	return 0;
}

static int Read(Stream *s, void *pv, uint32_t cb, uint32_t *pcbRead)
{
	uint64_t n = s->pos < s->block->size ? s->block->size - s->pos : 0;
	if (n > cb) n = cb;
	memcpy(pv, s->block->data + s->pos, n);
	s->pos += n;
	if (pcbRead) *pcbRead = (uint32_t)n;
	return S_OK;
}

static int Write(Stream *s, const void *pv, uint32_t cb, uint32_t *pcbWritten)
{
	uint64_t end = s->pos + cb;
	if (end > s->block->size)
	{
		unsigned char *data = realloc(s->block->data, end);
		if (!data) return E_OUTOFMEMORY;
		memset(data + s->block->size, 0, end - s->block->size);
		s->block->data = data;
		s->block->size = end;
	}
	memcpy(s->block->data + s->pos, pv, cb);
	s->pos = end;
	if (pcbWritten) *pcbWritten = cb;
	return S_OK;
}

static int Seek(Stream *s, int64_t dlibMove, uint32_t dwOrigin, uint64_t *plibNewPosition)
{
	int64_t origin = dwOrigin == 0 ? 0 : dwOrigin == 1 ? (int64_t)s->pos : dwOrigin == 2 ? (int64_t)s->block->size : -1;
	if (origin < 0 || origin + dlibMove < 0) return STG_E_INVALIDFUNCTION;
	s->pos = origin + dlibMove;
	if (plibNewPosition) *plibNewPosition = s->pos;
	return S_OK;
}

static int Stat(Stream *s, STATSTG *pstatstg, uint32_t grfStatFlag)
{
	memset(pstatstg, 0, sizeof *pstatstg);
	pstatstg->type = 2;	/* STGTY_STREAM */
	pstatstg->cbSize = s->block->size;
	return S_OK;
}

/* IUnknown, ISequentialStream, then IStream: Seek, SetSize, CopyTo, Commit, Revert, LockRegion, UnlockRegion, Stat, Clone. */
static void *StreamVtbl[14] = { QueryInterface, AddRef, Release, Read, Write, Seek, NULL, NULL, NULL, NULL, NULL, NULL, Stat, NULL };

int CreateStreamOnHGlobal(void *hGlobal, int fDeleteOnRelease, Stream **ppstm)
{
	Stream *s = calloc(1, sizeof(Stream));
	if (!s) return E_OUTOFMEMORY;
	s->vtbl = StreamVtbl;
	s->refs = 1;
	s->block = hGlobal;
	s->deleteOnRelease = fDeleteOnRelease;
	*ppstm = s;
	return S_OK;
}

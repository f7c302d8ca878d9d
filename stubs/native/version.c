/* Stand-in for Windows' version.dll: GetFileVersionInfoSize, GetFileVersionInfo and VerQueryValue
   over the VS_VERSION_INFO resource (RT_VERSION) of a PE file, as ObjectInfo declares them.
   File names and sub-block paths arrive as UTF-8; values are returned as Windows stores them
   (UTF-16 text, or binary such as the 4-byte translation entries). Failures set errno and give 0. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define ERROR_RESOURCE_TYPE_NOT_FOUND 1813
#define RT_VERSION 16

static uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t rd32(const uint8_t *p) { return rd16(p) | (uint32_t)rd16(p + 2) << 16; }

static uint8_t *file_read(const char *name, long *size)
{
    FILE *f = name ? fopen(name, "rb") : NULL;
    uint8_t *data = NULL;
    if (!f) {
        errno = ENOENT;
        return NULL;
    }
    if (fseek(f, 0, SEEK_END) == 0 && (*size = ftell(f)) > 0 && fseek(f, 0, SEEK_SET) == 0) {
        data = malloc(*size);
        if (data && fread(data, 1, *size, f) != (size_t)*size) {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    return data;
}

/* The first entry of a resource directory whose id matches (any id when id < 0); 0 when none. */
static uint32_t dir_entry(const uint8_t *rsrc, long avail, uint32_t dir, int id)
{
    if (dir + 16 > (uint32_t)avail)
        return 0;
    int count = rd16(rsrc + dir + 12) + rd16(rsrc + dir + 14);
    for (int i = 0; i < count && dir + 24 + 8 * i <= (uint32_t)avail; i++) {
        const uint8_t *e = rsrc + dir + 16 + 8 * i;
        if (id < 0 || rd32(e) == (uint32_t)id)
            return rd32(e + 4);
    }
    return 0;
}

/* Finds the version resource; returns a pointer into data and its size, or NULL. */
static const uint8_t *version_resource(const uint8_t *data, long size, uint32_t *length)
{
    if (size < 0x40 || data[0] != 'M' || data[1] != 'Z')
        return NULL;
    uint32_t pe = rd32(data + 0x3C);
    if (pe + 24 > (uint32_t)size || memcmp(data + pe, "PE\0\0", 4) != 0)
        return NULL;
    int sections = rd16(data + pe + 6);
    uint32_t opt = pe + 24, table = opt + rd16(data + pe + 20);
    uint32_t dirs = opt + (rd16(data + opt) == 0x20b ? 112 : 96);
    if (dirs + 24 > (uint32_t)size)
        return NULL;
    uint32_t rva = rd32(data + dirs + 16);
    for (int s = 0; s < sections && table + 40 * (s + 1) <= (uint32_t)size; s++) {
        const uint8_t *sec = data + table + 40 * s;
        uint32_t va = rd32(sec + 12), raw_size = rd32(sec + 16), raw = rd32(sec + 20);
        if (rva == 0 || rva < va || rva >= va + raw_size || raw + raw_size > (uint32_t)size)
            continue;
        const uint8_t *rsrc = data + raw + (rva - va);
        long avail = raw_size - (rva - va);
        uint32_t e = dir_entry(rsrc, avail, 0, RT_VERSION);
        if (!(e & 0x80000000u) || !(e = dir_entry(rsrc, avail, e & 0x7FFFFFFFu, -1)))
            return NULL;
        if (!(e & 0x80000000u) || !(e = dir_entry(rsrc, avail, e & 0x7FFFFFFFu, -1)))
            return NULL;
        if ((e & 0x80000000u) || e + 8 > (uint32_t)avail)
            return NULL;
        uint32_t at = rd32(rsrc + e) - va;
        *length = rd32(rsrc + e + 4);
        if (rd32(rsrc + e) < va || raw + at + *length > (uint32_t)size)
            return NULL;
        return data + raw + at;
    }
    return NULL;
}

int32_t GetFileVersionInfoSize(const char *filename, int32_t *handle)
{
    long size = 0;
    uint32_t length = 0;
    uint8_t *data = file_read(filename, &size);
    if (handle)
        *handle = 0;
    if (!data)
        return 0;
    if (!version_resource(data, size, &length)) {
        errno = ERROR_RESOURCE_TYPE_NOT_FOUND;
        length = 0;
    }
    free(data);
    return (int32_t)length;
}

int GetFileVersionInfo(const char *filename, int32_t handle, int32_t len, uint8_t *block)
{
    long size = 0;
    uint32_t length = 0;
    uint8_t *data = file_read(filename, &size);
    const uint8_t *resource = data ? version_resource(data, size, &length) : NULL;
    (void)handle;
    if (resource && len > 0)
        memcpy(block, resource, length < (uint32_t)len ? length : (uint32_t)len);
    else if (data)
        errno = ERROR_RESOURCE_TYPE_NOT_FOUND;
    free(data);
    return resource != NULL && len > 0;
}

/* A block: WORD wLength, WORD wValueLength, WORD wType (1 text, 0 binary), WCHAR szKey[], padding
   to 4 bytes, the value, padding, then the child blocks up to wLength. */
static uint32_t align4(uint32_t n) { return (n + 3) & ~3u; }

static uint32_t key_end(const uint8_t *block, uint32_t at, uint32_t end)
{
    uint32_t k = at + 6;
    while (k + 2 <= end && rd16(block + k))
        k += 2;
    return k + 2;
}

static int key_equals(const uint8_t *block, uint32_t at, const char *name, size_t n)
{
    for (size_t i = 0; i < n; i++) {
        uint16_t c = rd16(block + at + 6 + 2 * i);
        if (c > 127 || tolower(c) != tolower((unsigned char)name[i]))
            return 0;
    }
    return rd16(block + at + 6 + 2 * n) == 0;
}

int VerQueryValue(const uint8_t *block, const char *subblock, void **buffer, int32_t *len)
{
    static uint8_t value[4096];
    uint32_t at = 0;
    const char *path = subblock ? subblock : "";
    *buffer = NULL;
    *len = 0;
    for (;;) {
        while (*path == '\\')
            path++;
        uint32_t value_at = align4(key_end(block, at, at + rd16(block + at)));
        uint32_t count = rd16(block + at + 2), type = rd16(block + at + 4);
        uint32_t bytes = type == 1 ? 2 * count : count;
        if (*path == '\0') {
            if (bytes > sizeof value - 2 || value_at + bytes > at + rd16(block + at))
                return 0;
            memset(value, 0, sizeof value);
            memcpy(value, block + value_at, bytes);
            *buffer = value;
            *len = (int32_t)count;
            return count > 0 || type == 1;
        }
        size_t n = strcspn(path, "\\");
        uint32_t child = align4(value_at + bytes), block_end = at + rd16(block + at);
        for (; child + 6 < block_end && rd16(block + child); child = align4(child + rd16(block + child)))
            if (key_equals(block, child, path, n))
                break;
        if (child + 6 >= block_end || rd16(block + child) == 0)
            return 0;
        at = child;
        path += n;
    }
}

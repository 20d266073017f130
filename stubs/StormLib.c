/* Stand-in for StormLib.dll, whose Debian build (libstorm9) aborts on every write: the five calls
 * that FontCraftClass makes, reading and rewriting MPQ version 1 archives for real. Files are
 * added as they are, uncompressed: no caller asks for compression. Paths to local files may hold
 * backslashes and are opened with slashes; archived names keep theirs. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MPQ_MAGIC 0x1A51504Du /* "MPQ\x1A" */
#define HASH_FREE 0xFFFFFFFFu
#define HASH_DELETED 0xFFFFFFFEu
#define FILE_EXISTS 0x80000000u
#define FILE_FIX_KEY 0x00020000u /* the encryption key depends on the file's position */

typedef struct { uint32_t name1, name2, locale_platform, block; } HashEntry;
typedef struct { uint32_t offset, packed_size, size, flags; } BlockEntry;
typedef struct {
    FILE *file;
    long base; /* where the archive starts in the file */
    /* magic, header size, archive size, format version and sector shift,
       hash table position, block table position, hash table entries, block table entries */
    uint32_t header[8];
    HashEntry *hash;
    BlockEntry *block;
    int changed;
} Archive;

static uint32_t crypt_table[0x500];

static void init_crypt_table(void)
{
    uint32_t seed = 0x00100001;
    for (int i = 0; i < 0x100; i++)
        for (int j = 0; j < 5; j++) {
            uint32_t high;
            seed = (seed * 125 + 3) % 0x2AAAAB;
            high = (seed & 0xFFFF) << 16;
            seed = (seed * 125 + 3) % 0x2AAAAB;
            crypt_table[i + j * 0x100] = high | (seed & 0xFFFF);
        }
}

/* type 0: position in the hash table, 1 and 2: the two name checks, 3: encryption key */
static uint32_t hash_string(const char *text, int type)
{
    uint32_t seed1 = 0x7FED7FED, seed2 = 0xEEEEEEEE;
    if (!crypt_table[0]) init_crypt_table();
    for (; *text; text++) {
        uint32_t c = toupper((unsigned char)(*text == '/' ? '\\' : *text));
        seed1 = crypt_table[type * 0x100 + c] ^ (seed1 + seed2);
        seed2 = c + seed1 + seed2 + (seed2 << 5) + 3;
    }
    return seed1;
}

static void crypt_data(uint32_t *data, uint32_t count, uint32_t key, int decrypt)
{
    uint32_t seed = 0xEEEEEEEE;
    for (uint32_t i = 0; i < count; i++) {
        uint32_t plain;
        seed += crypt_table[0x400 + (key & 0xFF)];
        plain = decrypt ? data[i] ^ (key + seed) : data[i];
        data[i] ^= key + seed;
        key = ((~key << 21) + 0x11111111) | (key >> 11);
        seed = plain + seed + (seed << 5) + 3;
    }
}

static int read_table(Archive *a, uint32_t position, uint32_t count, void **table, const char *key)
{
    *table = calloc(count ? count : 1, 16);
    if (!*table || fseek(a->file, a->base + position, SEEK_SET) || fread(*table, 16, count, a->file) != count)
        return 0;
    crypt_data(*table, count * 4, hash_string(key, 3), 1);
    return 1;
}

static int write_table(Archive *a, uint32_t position, uint32_t count, const void *table, const char *key)
{
    uint32_t *copy = malloc(count * 16 + 1);
    int written;
    memcpy(copy, table, count * 16);
    crypt_data(copy, count * 4, hash_string(key, 3), 0);
    written = !fseek(a->file, a->base + position, SEEK_SET) && fwrite(copy, 16, count, a->file) == count;
    free(copy);
    return written;
}

static char *slashed(const char *path)
{
    char *copy = strdup(path);
    for (char *p = copy; *p; p++)
        if (*p == '\\') *p = '/';
    return copy;
}

static void free_archive(Archive *a)
{
    fclose(a->file);
    free(a->hash);
    free(a->block);
    free(a);
}

/* The hash table slot that holds the name, or with free_slot set, the first slot that can take
   it; -1 where there is none. */
static long find_slot(Archive *a, const char *name, int free_slot)
{
    uint32_t count = a->header[6], start = hash_string(name, 0);
    uint32_t name1 = hash_string(name, 1), name2 = hash_string(name, 2);
    for (uint32_t i = 0; i < count; i++) {
        uint32_t slot = (start + i) & (count - 1);
        HashEntry *e = &a->hash[slot];
        if (free_slot ? e->block >= HASH_DELETED : e->block == HASH_FREE)
            return free_slot ? (long)slot : -1;
        if (!free_slot && e->block != HASH_DELETED && e->name1 == name1 && e->name2 == name2)
            return slot;
    }
    return -1;
}

/* The end of the stored files, and with tables set, of the hash and block tables too. */
static uint32_t data_end(Archive *a, int tables)
{
    uint32_t end = a->header[1];
    for (uint32_t i = 0; i < a->header[7]; i++)
        if ((a->block[i].flags & FILE_EXISTS) && a->block[i].offset + a->block[i].packed_size > end)
            end = a->block[i].offset + a->block[i].packed_size;
    if (tables && a->header[4] + a->header[6] * 16 > end) end = a->header[4] + a->header[6] * 16;
    if (tables && a->header[5] + a->header[7] * 16 > end) end = a->header[5] + a->header[7] * 16;
    return end;
}

int SFileOpenArchive(const char *name, int priority, int flags, void **handle)
{
    char *path = slashed(name);
    Archive *a = calloc(1, sizeof(Archive));
    a->file = fopen(path, "r+b");
    free(path);
    if (!a->file) {
        free(a);
        return 0;
    }
    /* the header stands at the start of the file or at a multiple of 512 bytes */
    for (; !fseek(a->file, a->base, SEEK_SET) && fread(a->header, 4, 8, a->file) == 8; a->base += 512) {
        uint32_t count = a->header[6];
        if (a->header[0] != MPQ_MAGIC || (a->header[3] & 0xFFFF) != 0 || !count || (count & (count - 1)))
            continue;
        if (read_table(a, a->header[4], count, (void **)&a->hash, "(hash table)") &&
            read_table(a, a->header[5], a->header[7], (void **)&a->block, "(block table)")) {
            *handle = a;
            return 1;
        }
        break;
    }
    free_archive(a);
    return 0;
}

int SFileRemoveFile(void *handle, const char *name, int scope)
{
    Archive *a = handle;
    long slot = find_slot(a, name, 0);
    if (slot < 0) return 0;
    if (a->hash[slot].block < a->header[7]) memset(&a->block[a->hash[slot].block], 0, sizeof(BlockEntry));
    memset(&a->hash[slot], 0xFF, sizeof(HashEntry));
    a->hash[slot].block = HASH_DELETED;
    a->changed = 1;
    return 1;
}

/* StormLib masks out flags it doesn't know and compresses only under MPQ_FILE_COMPRESS, which no
   caller passes, so the file's bytes are stored as they are. */
int SFileAddFileEx(void *handle, const char *local_file, const char *name, int flags, int compression,
                   int compression_next)
{
    Archive *a = handle;
    char *path = slashed(local_file);
    FILE *in = fopen(path, "rb");
    long slot = find_slot(a, name, 1), size;
    uint32_t offset = data_end(a, 1);
    char *data = NULL;
    BlockEntry *blocks;
    int ok = in && find_slot(a, name, 0) < 0 && slot >= 0 && !fseek(in, 0, SEEK_END) && (size = ftell(in)) >= 0 &&
             (data = malloc(size + 1)) && !fseek(in, 0, SEEK_SET) && fread(data, 1, size, in) == (size_t)size &&
             !fseek(a->file, a->base + offset, SEEK_SET) && fwrite(data, 1, size, a->file) == (size_t)size &&
             (blocks = realloc(a->block, (a->header[7] + 1) * sizeof(BlockEntry)));
    free(path);
    free(data);
    if (in) fclose(in);
    if (!ok) return 0;
    a->block = blocks;
    a->block[a->header[7]] = (BlockEntry){offset, (uint32_t)size, (uint32_t)size, FILE_EXISTS};
    a->hash[slot] = (HashEntry){hash_string(name, 1), hash_string(name, 2), 0, a->header[7]++};
    a->changed = 1;
    return 1;
}

static Archive *sorting;

static int by_offset(const void *x, const void *y)
{
    uint32_t a = sorting->block[*(const uint32_t *)x].offset, b = sorting->block[*(const uint32_t *)y].offset;
    return a < b ? -1 : a > b;
}

/* Moves the stored files together in their order, drops the block entries of removed files and
   renumbers the hash table to match. */
int SFileCompactArchive(void *handle, const char *listfile, int reserved)
{
    Archive *a = handle;
    uint32_t count = a->header[7], live = 0, position = a->header[1];
    uint32_t *order = malloc(count * 4 + 4), *renumber = malloc(count * 4 + 4);
    char *buffer = malloc(65536);
    int ok = 1;
    for (uint32_t i = 0; i < count; i++) {
        renumber[i] = HASH_DELETED;
        if (a->block[i].flags & FILE_EXISTS) order[live++] = i;
    }
    sorting = a;
    qsort(order, live, 4, by_offset);
    for (uint32_t i = 0; i < live; i++) {
        BlockEntry *b = &a->block[order[i]];
        if ((b->flags & FILE_FIX_KEY) && b->offset != position) ok = 0;
        position += b->packed_size;
    }
    position = a->header[1];
    for (uint32_t i = 0; ok && i < live; i++) {
        BlockEntry *b = &a->block[order[i]];
        for (uint32_t done = 0, part; ok && done < b->packed_size; done += part) {
            part = b->packed_size - done < 65536 ? b->packed_size - done : 65536;
            ok = !fseek(a->file, a->base + b->offset + done, SEEK_SET) && fread(buffer, 1, part, a->file) == part &&
                 !fseek(a->file, a->base + position + done, SEEK_SET) && fwrite(buffer, 1, part, a->file) == part;
        }
        b->offset = position;
        position += b->packed_size;
    }
    if (ok) {
        live = 0;
        for (uint32_t i = 0; i < count; i++)
            if (a->block[i].flags & FILE_EXISTS) {
                a->block[live] = a->block[i];
                renumber[i] = live++;
            }
        for (uint32_t i = 0; i < a->header[6]; i++)
            if (a->hash[i].block < count) a->hash[i].block = renumber[a->hash[i].block];
        a->header[7] = live;
        a->changed = 1;
    }
    free(order);
    free(renumber);
    free(buffer);
    return ok;
}

/* Writes the tables behind the stored files, then the header, and cuts the file there. */
int SFileCloseArchive(void *handle)
{
    Archive *a = handle;
    int ok = 1;
    if (a->changed) {
        a->header[4] = data_end(a, 0);
        a->header[5] = a->header[4] + a->header[6] * 16;
        a->header[2] = a->header[5] + a->header[7] * 16;
        ok = write_table(a, a->header[4], a->header[6], a->hash, "(hash table)") &&
             write_table(a, a->header[5], a->header[7], a->block, "(block table)") &&
             !fseek(a->file, a->base, SEEK_SET) && fwrite(a->header, 4, 8, a->file) == 8 && !fflush(a->file) &&
             !ftruncate(fileno(a->file), a->base + a->header[2]);
    }
    free_archive(a);
    return ok;
}

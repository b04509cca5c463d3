/* Stand-in for the jEnesisDX native console core (libjEnesisDX.so, DorbetorGenesis.cs): a tiny machine with ROM, 64 KiB work RAM, two pads and a frame counter; no CPU, video chip or sound. */
#include <lz4.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define API __attribute__((visibility("default")))
#define SCR_W 320
#define SCR_H 240
#define NKEYS 13                 /* GameInputController.NUM_KEYS, indexed by its BUTTON enum */
#define RAM_SIZE 0x10000         /* work RAM, 68000 addresses 0xFF0000-0xFFFFFF (mirrored below) */
#define STATE_SIZE 140620        /* DorbetorGenesis.JENESIS_STATE_SIZE */
#define FPS 60
#define FRAME_NS 16666667L
#define REWIND_EVERY 4           /* one rewind snapshot per 4 frames */
#define SPR 16                   /* player square size */

enum { K_A, K_B, K_C, K_X, K_Y, K_Z, K_START, K_MODE, K_UP, K_DOWN, K_LEFT, K_RIGHT, K_REWIND };

/* What the stand-in "game" keeps in work RAM (offsets from 0xFF0000, big-endian like the 68000). */
#define R_FRAME 0x0000 /* u32 frame counter */
#define R_POS   0x0010 /* u16 x, u16 y per player: P1 at 0x10, P2 at 0x14 */
#define R_MASK  0x0020 /* u16 pressed-button mask per player: P1 0x20, P2 0x22 */
#define R_SUM   0x0024 /* u16 running checksum of pressed buttons */
#define R_ROM   0x0026 /* u8 ROM byte fetched this frame, u8 running sum of those at 0x27 */

/* State blob layout (STATE_SIZE bytes, the rest reserved and zero). */
#define S_MAGIC 0      /* "JDXS" */
#define S_VER   4
#define S_CRC   8      /* CRC-32 of the ROM as started */
#define S_ROMSZ 12
#define S_FRAME 16
#define S_SIX   20
#define S_IN    24     /* 2 x NKEYS input bytes */
#define S_RAM   64
#define STATE_VERSION 1

typedef struct {
    uint32_t frame;
    uint8_t six, in[2][NKEYS];
    uint8_t ram[RAM_SIZE];
} Machine;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static Machine m;
static uint8_t *rom;
static uint32_t rom_size, rom_crc;
static int started, paused, background, sound_on, sound_ctx;
static struct timespec deadline;
static Machine *ring;           /* rewind snapshots */
static int ring_cap, ring_count, ring_head, rw_playing, rw_pos;

/* ---------- helpers ---------- */
static uint16_t rd16(const Machine *s, uint32_t a) { return (uint16_t)(s->ram[a & 0xFFFF] << 8 | s->ram[(a + 1) & 0xFFFF]); }
static void wr16(Machine *s, uint32_t a, uint32_t v) { s->ram[a & 0xFFFF] = (uint8_t)(v >> 8); s->ram[(a + 1) & 0xFFFF] = (uint8_t)v; }
static void put32(uint8_t *p, uint32_t v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = (uint8_t)v; }
static uint32_t get32(const uint8_t *p) { return (uint32_t)p[0] << 24 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 8 | p[3]; }

static uint32_t crc32(const uint8_t *p, uint32_t n)
{
    uint32_t c = 0xFFFFFFFFu;
    while (n--) {
        c ^= *p++;
        for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
    }
    return ~c;
}

static int running(void) { return started && !paused && !background && !rw_playing; }

static void ring_clear(void) { ring_count = ring_head = rw_playing = rw_pos = 0; }
static int ring_index(int back) { return ((ring_head - 1 - back) % ring_cap + ring_cap) % ring_cap; }

/* ---------- one frame ---------- */
static uint16_t pad_mask(const Machine *s, int p)
{
    uint16_t mask = 0;
    for (int k = 0; k < NKEYS; k++) {
        int six_only = (k >= K_X && k <= K_Z) || k == K_MODE; /* a three-button pad has no X/Y/Z/MODE */
        if (s->in[p][k] && (s->six || !six_only)) mask |= (uint16_t)(1u << k);
    }
    return mask;
}

static void step(void)
{
    Machine *s = &m;
    uint16_t sum = rd16(s, R_SUM);
    for (int p = 0; p < 2; p++) {
        uint16_t mask = pad_mask(s, p);
        int x = rd16(s, R_POS + 4 * p), y = rd16(s, R_POS + 4 * p + 2);
        int v = (mask & (1 << K_B)) ? 2 : 1; /* B runs */
        if ((mask & (1 << K_UP)) && y >= v) y -= v;
        if ((mask & (1 << K_DOWN)) && y + v <= SCR_H - SPR) y += v;
        if ((mask & (1 << K_LEFT)) && x >= v) x -= v;
        if ((mask & (1 << K_RIGHT)) && x + v <= SCR_W - SPR) x += v;
        wr16(s, R_POS + 4 * p, (uint32_t)x);
        wr16(s, R_POS + 4 * p + 2, (uint32_t)y);
        wr16(s, R_MASK + 2 * p, mask);
        if (mask) sum = (uint16_t)(sum * 33u + mask * (p ? 13u : 7u));
    }
    wr16(s, R_SUM, sum);
    uint8_t b = rom_size ? rom[s->frame % rom_size] : 0; /* the "game" reads its ROM, so ROM patches show */
    s->ram[R_ROM] = b;
    s->ram[R_ROM + 1] = (uint8_t)(s->ram[R_ROM + 1] + b);
    s->frame++;
    wr16(s, R_FRAME, s->frame >> 16);
    wr16(s, R_FRAME + 2, s->frame & 0xFFFF);
    if (ring && s->frame % REWIND_EVERY == 0) {
        ring[ring_head] = *s;
        ring_head = (ring_head + 1) % ring_cap;
        if (ring_count < ring_cap) ring_count++;
    }
}

/* ---------- picture: RGB24, bottom row first (as Texture2D.LoadRawTextureData takes it) ---------- */
static void render(const Machine *s, uint8_t *buf, int w, int h)
{
    if (!buf || w <= 0 || h <= 0) return;
    uint16_t mask[2] = { rd16(s, R_MASK), rd16(s, R_MASK + 2) }, sum = rd16(s, R_SUM);
    int px[2] = { rd16(s, R_POS), rd16(s, R_POS + 4) }, py[2] = { rd16(s, R_POS + 2), rd16(s, R_POS + 6) };
    uint32_t f = s->frame;
    for (int y = 0; y < h; y++) {
        uint8_t *o = buf + (size_t)(h - 1 - y) * w * 3;
        for (int x = 0; x < w; x++, o += 3) {
            uint8_t r = (uint8_t)((x + f) & 0x3F), g = (uint8_t)((y + (f >> 1)) & 0x3F), b = (uint8_t)(0x20 + (s->ram[R_ROM + 1] >> 2));
            if (y < 16) {                               /* pressed buttons: P1 top row, P2 below */
                int k = x / 24, on = k < NKEYS && (mask[y / 8] >> k & 1) && x % 24 < 22 && y % 8 < 7;
                if (on) r = g = b = 0xF0;
            } else if (y >= h - 8) {                    /* checksum strip */
                r = (uint8_t)sum; g = (uint8_t)(sum >> 8); b = 0x80;
            }
            for (int p = 0; p < 2; p++)
                if (x >= px[p] && x < px[p] + SPR && y >= py[p] && y < py[p] + SPR) {
                    r = p ? 0x20 : 0xE0; g = 0x20; b = p ? 0xE0 : 0x20;
                }
            o[0] = r; o[1] = g; o[2] = b;
        }
    }
}

/* ---------- state blob ---------- */
static void state_write(uint8_t *st)
{
    memset(st, 0, STATE_SIZE);
    memcpy(st + S_MAGIC, "JDXS", 4);
    put32(st + S_VER, STATE_VERSION);
    put32(st + S_CRC, rom_crc);
    put32(st + S_ROMSZ, rom_size);
    put32(st + S_FRAME, m.frame);
    st[S_SIX] = m.six;
    memcpy(st + S_IN, m.in, sizeof m.in);
    memcpy(st + S_RAM, m.ram, RAM_SIZE);
}

/* Takes a blob only if it is one of ours and was made with the ROM now running. */
static int state_read(const uint8_t *st)
{
    if (!st || !started || memcmp(st + S_MAGIC, "JDXS", 4) || get32(st + S_VER) != STATE_VERSION
        || get32(st + S_CRC) != rom_crc || get32(st + S_ROMSZ) != rom_size) return 0;
    m.frame = get32(st + S_FRAME);
    m.six = st[S_SIX];
    memcpy(m.in, st + S_IN, sizeof m.in);
    memcpy(m.ram, st + S_RAM, RAM_SIZE);
    ring_clear();
    return 1;
}

/* ---------- life cycle ---------- */
API void InitJenesis(void)
{
    pthread_mutex_lock(&mu);
    memset(&m, 0, sizeof m);
    paused = background = 0;
    sound_on = sound_ctx = 1;
    pthread_mutex_unlock(&mu);
}

API int StartGameJenesis(const uint8_t *data, int datasize)
{
    if (!data || datasize <= 0) return 0;
    uint8_t *copy = malloc((size_t)datasize);
    if (!copy) return 0;
    memcpy(copy, data, (size_t)datasize);
    pthread_mutex_lock(&mu);
    free(rom);
    rom = copy;
    rom_size = (uint32_t)datasize;
    rom_crc = crc32(rom, rom_size);
    uint8_t six = m.six;
    memset(&m, 0, sizeof m);
    m.six = six;
    wr16(&m, R_POS, 80); wr16(&m, R_POS + 2, 112);   /* P1 left, P2 right */
    wr16(&m, R_POS + 4, 224); wr16(&m, R_POS + 6, 112);
    ring_clear();
    started = 1;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    pthread_mutex_unlock(&mu);
    return 1;
}

API void ShutDownJenesis(void)
{
    pthread_mutex_lock(&mu);
    started = 0;
    free(rom); rom = NULL; rom_size = rom_crc = 0;
    free(ring); ring = NULL; ring_cap = 0;
    ring_clear();
    memset(&m, 0, sizeof m);
    pthread_mutex_unlock(&mu);
}

/* ---------- running frames ---------- */
static void add_ns(struct timespec *t, long ns)
{
    t->tv_nsec += ns;
    while (t->tv_nsec >= 1000000000L) { t->tv_nsec -= 1000000000L; t->tv_sec++; }
}

/* The single-play thread calls this in a tight loop, so it paces itself to 60 frames a second. */
API void UpdateJenesis(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    pthread_mutex_lock(&mu);
    int run = running();
    if (run) step();
    if (!run || now.tv_sec > deadline.tv_sec + 1) deadline = now;  /* idle or far behind: start over */
    add_ns(&deadline, FRAME_NS);
    struct timespec until = deadline;
    pthread_mutex_unlock(&mu);
    clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &until, NULL);
}

/* Multiplayer: one frame, then wait the rest of the frame time the caller hands in (microseconds). */
API void UpdateInMicroJenesis(int deltatime)
{
    pthread_mutex_lock(&mu);
    if (running()) step();
    pthread_mutex_unlock(&mu);
    if (deltatime > 0) {
        struct timespec t = { deltatime / 1000000, (long)(deltatime % 1000000) * 1000 };
        nanosleep(&t, NULL);
    }
}

/* Called from the main loop when no updater thread runs: one frame, no waiting. */
API void UpdateSinglePlayJenesis(void)
{
    pthread_mutex_lock(&mu);
    if (running()) step();
    pthread_mutex_unlock(&mu);
}

API void OnPauseJenesis(void) { pthread_mutex_lock(&mu); paused = 1; pthread_mutex_unlock(&mu); }
API void OnResumeJenesis(void) { pthread_mutex_lock(&mu); paused = 0; pthread_mutex_unlock(&mu); }
API void OnEnterBackGroundJenesis(void) { pthread_mutex_lock(&mu); background = 1; pthread_mutex_unlock(&mu); }
API void OnEnterForeGroundJenesis(void) { pthread_mutex_lock(&mu); background = 0; pthread_mutex_unlock(&mu); }

/* No sound is produced; the switches are only kept. */
API void EnableSoundJenesis(int enable) { pthread_mutex_lock(&mu); sound_on = enable != 0; pthread_mutex_unlock(&mu); }
API void UpdateContext(int focusStatus) { pthread_mutex_lock(&mu); sound_ctx = focusStatus != 0; pthread_mutex_unlock(&mu); }

API void EnableSixButtonControllJenesis(int enable) { pthread_mutex_lock(&mu); m.six = enable != 0; pthread_mutex_unlock(&mu); }

/* ---------- input: NKEYS bytes per player, nonzero = held ---------- */
static void set_input(int p, const uint8_t *keys)
{
    if (!keys) return;
    for (int k = 0; k < NKEYS; k++) m.in[p][k] = keys[k] != 0;
}

API void UpdateInputJenesis(const uint8_t *p1, const uint8_t *p2)
{
    pthread_mutex_lock(&mu); set_input(0, p1); set_input(1, p2); pthread_mutex_unlock(&mu);
}
API void UpdateInputP1Jenesis(const uint8_t *p) { pthread_mutex_lock(&mu); set_input(0, p); pthread_mutex_unlock(&mu); }
API void UpdateInputP2Jenesis(const uint8_t *p) { pthread_mutex_lock(&mu); set_input(1, p); pthread_mutex_unlock(&mu); }

/* ---------- picture ---------- */
API void GetFrameBufferJenesis(uint8_t *buffer, int width, int height)
{
    pthread_mutex_lock(&mu); render(&m, buffer, width, height); pthread_mutex_unlock(&mu);
}

/* The first 3 bytes of the frame buffer (bottom-left pixel). */
API void GetFirstPixelJenesis(uint8_t *buffer)
{
    static uint8_t fb[SCR_W * SCR_H * 3];
    if (!buffer) return;
    pthread_mutex_lock(&mu);
    render(&m, fb, SCR_W, SCR_H);
    memcpy(buffer, fb, 3);
    pthread_mutex_unlock(&mu);
}

/* ---------- state, save files ---------- */
API void GetStateJenesis(uint8_t *state)
{
    if (!state) return;
    pthread_mutex_lock(&mu); state_write(state); pthread_mutex_unlock(&mu);
}

API void SetStateJenesis(const uint8_t *state)
{
    pthread_mutex_lock(&mu); state_read(state); pthread_mutex_unlock(&mu);
}

API int SaveGameJenesis(const char *filepath)
{
    if (!filepath || !*filepath) return 0;
    uint8_t *st = malloc(STATE_SIZE);
    if (!st) return 0;
    pthread_mutex_lock(&mu);
    int ok = started;
    if (ok) state_write(st);
    pthread_mutex_unlock(&mu);
    FILE *f = ok ? fopen(filepath, "wb") : NULL;
    if (f) {
        ok = fwrite(st, 1, STATE_SIZE, f) == STATE_SIZE;
        ok = (fclose(f) == 0) && ok;
    } else ok = 0;
    free(st);
    return ok;
}

/* crc: 0 takes any save made with the running ROM; otherwise it must also equal the ROM's CRC-32. */
API int LoadGameJenesis(const char *filepath, int crc)
{
    if (!filepath || !*filepath) return 0;
    FILE *f = fopen(filepath, "rb");
    if (!f) return 0;
    uint8_t *st = malloc(STATE_SIZE + 1);
    int ok = st && fread(st, 1, STATE_SIZE + 1, f) == STATE_SIZE;   /* exactly one state, no more */
    fclose(f);
    if (ok) {
        pthread_mutex_lock(&mu);
        ok = (crc == 0 || (uint32_t)crc == rom_crc) && state_read(st);
        pthread_mutex_unlock(&mu);
    }
    free(st);
    return ok;
}

/* ---------- LZ4, handed on to liblz4 ---------- */
API int LZ4Compress(const uint8_t *source, uint8_t *dest, int sourceSize, int maxDestSize)
{
    if (!source || !dest) return 0;
    return LZ4_compress_default((const char *)source, (char *)dest, sourceSize, maxDestSize);
}

/* As called: the third argument is the compressed size, the fourth the room in dest. */
API int LZ4DeCompress(const uint8_t *source, uint8_t *dest, int decompressedSize, int maxDecompressedSize)
{
    if (!source || !dest) return -1;
    return LZ4_decompress_safe((const char *)source, (char *)dest, decompressedSize, maxDecompressedSize);
}

/* ---------- RAM and ROM access (68000 addresses; work RAM is address & 0xFFFF) ---------- */
API uint8_t GetRomAtJenesis(uint32_t address)
{
    pthread_mutex_lock(&mu);
    uint8_t v = address < rom_size ? rom[address] : 0;
    pthread_mutex_unlock(&mu);
    return v;
}

API void WriteRomAtJenesis(uint32_t address, uint8_t value)
{
    pthread_mutex_lock(&mu);
    if (address < rom_size) rom[address] = value;
    pthread_mutex_unlock(&mu);
}

API uint8_t GetByteAtJenesis(uint32_t address)
{
    pthread_mutex_lock(&mu);
    uint8_t v = m.ram[address & 0xFFFF];
    pthread_mutex_unlock(&mu);
    return v;
}

API void WriteByteAtJenesis(uint32_t address, uint32_t value)
{
    pthread_mutex_lock(&mu); m.ram[address & 0xFFFF] = (uint8_t)value; pthread_mutex_unlock(&mu);
}

/* isShort: a big-endian word, else a byte. isDecimal: the value is BCD (0x1234 reads as 1234). */
API int GetValueAtJenesis(uint32_t address, int isShort, int isDecimal)
{
    pthread_mutex_lock(&mu);
    uint32_t v = isShort ? rd16(&m, address) : m.ram[address & 0xFFFF];
    pthread_mutex_unlock(&mu);
    if (!isDecimal) return (int)v;
    int d = 0;
    for (int shift = isShort ? 12 : 4; shift >= 0; shift -= 4) d = d * 10 + (int)(v >> shift & 0xF);
    return d;
}

API void WriteValueAtJenesis(uint32_t address, uint32_t value, int isShort)
{
    pthread_mutex_lock(&mu);
    if (isShort) wr16(&m, address, value); else m.ram[address & 0xFFFF] = (uint8_t)value;
    pthread_mutex_unlock(&mu);
}

/* ---------- rewind: a ring of snapshots covering the last `second` seconds ---------- */
API void SetupGameReWindStateJenesis(int second)
{
    pthread_mutex_lock(&mu);
    free(ring); ring = NULL; ring_cap = 0;
    ring_clear();
    if (second > 0) {
        ring_cap = second * FPS / REWIND_EVERY;
        ring = calloc((size_t)ring_cap, sizeof *ring);
        if (!ring) ring_cap = 0;
    }
    pthread_mutex_unlock(&mu);
}

/* Each call draws the next older snapshot (newest first) and holds the core; false once none is left. */
API int GetFrameRewindBufferJenesis(uint8_t *buffer, int width, int height)
{
    int ok = 0;
    pthread_mutex_lock(&mu);
    if (ring && ring_count > 0) {
        if (!rw_playing) { rw_playing = 1; rw_pos = 0; }
        else if (rw_pos + 1 < ring_count) rw_pos++;
        else goto done;
        render(&ring[ring_index(rw_pos)], buffer, width, height);
        ok = 1;
    }
done:
    pthread_mutex_unlock(&mu);
    return ok;
}

/* Goes back to the snapshot the playback reached (the oldest one if none was played) and drops the newer ones.
   The pads keep what the player holds now. */
API void LoadGameReWindStateJenesis(void)
{
    pthread_mutex_lock(&mu);
    if (ring && ring_count > 0 && started) {
        int pos = rw_playing ? rw_pos : ring_count - 1, i = ring_index(pos);
        uint8_t in[2][NKEYS], six = m.six;
        memcpy(in, m.in, sizeof in);
        m = ring[i];
        memcpy(m.in, in, sizeof in);
        m.six = six;
        ring_head = (i + 1) % ring_cap;
        ring_count -= pos;
    }
    rw_playing = rw_pos = 0;
    pthread_mutex_unlock(&mu);
}

/*
 * Stand-in for the Windows window functions (user32.dll, kernel32.dll) that the project P/Invokes,
 * built with gcc as libuser32.so and libkernel32.so, which Mono finds for "user32.dll" and "kernel32.dll".
 * It holds the windows of host programs that are not here:
 *  - "Winamp v1.x" (class name), while the environment variable WINAMP_PLAYLIST names an .m3u playlist:
 *    it answers Winamp's WM_COMMAND buttons and WM_USER IPC calls with a play clock;
 *  - "iTunes" (class name), while ITUNES_PLAYLIST names the iTunes stand-in's playlist file;
 *  - "Front Display" (title), while FRONT_DISPLAY_OUT names a file ("-": standard output):
 *    it prints each message it receives there.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define WINAMP ((void *)0x1001)
#define ITUNES ((void *)0x1002)
#define FRONT_DISPLAY ((void *)0x1003)

#define WM_COPYDATA 0x004A
#define WM_USER 0x0400
#define WM_COMMAND 0x0111
#define TITLE_ADDRESS 0x100000
#define TITLE_SIZE 0x100
#define MAX_SONGS 256

typedef struct
{
    uintptr_t dwData;
    uint32_t cbData;
    void *lpData;
} COPYDATASTRUCT;

/* Winamp's state */
static char loaded[1024];
static char titles[MAX_SONGS][TITLE_SIZE];
static int lengths[MAX_SONGS]; /* seconds */
static int count, position, volume = 255;
static int state;              /* 0 stopped, 1 playing, 3 paused */
static long offset_ms;         /* where the clock started */
static long started_ms;        /* when it started, while playing */

static long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

/* Text given by .NET may come as UTF-8 or UTF-16: this takes either to UTF-8. */
static void to_utf8(const void *text, char *out, size_t size, long bytes)
{
    const unsigned char *p = text;
    size_t n = 0;
    if (text == NULL) { out[0] = 0; return; }
    if (bytes < 0 && !(p[0] && p[1] == 0)) { snprintf(out, size, "%s", (const char *)text); return; }
    for (long i = 0; (bytes < 0 || i + 1 < bytes) && n + 4 < size; i += 2)
    {
        unsigned c = p[i] | (p[i + 1] << 8);
        if (c == 0) break;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* Reads Winamp's playlist (#EXTINF:seconds,title lines before each file) when its name changes. */
static int winamp_exists(void)
{
    const char *name = getenv("WINAMP_PLAYLIST");
    if (name == NULL || !*name) return 0;
    if (strcmp(name, loaded) == 0) return 1;
    FILE *file = fopen(name, "r");
    if (file == NULL) return 0;
    snprintf(loaded, sizeof loaded, "%s", name);
    char line[1024];
    int length = 0;
    char title[TITLE_SIZE] = "";
    count = position = state = 0;
    offset_ms = 0;
    while (fgets(line, sizeof line, file) && count < MAX_SONGS)
    {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, "#EXTINF:", 8) == 0)
        {
            char *comma = strchr(line, ',');
            length = atoi(line + 8);
            snprintf(title, sizeof title, "%s", comma ? comma + 1 : "");
        }
        else if (line[0] && line[0] != '#')
        {
            if (!title[0])
            {
                const char *base = strrchr(line, '/') ? strrchr(line, '/') + 1 : line;
                snprintf(title, sizeof title, "%.*s", (int)(strrchr(base, '.') ? strrchr(base, '.') - base : (long)strlen(base)), base);
            }
            snprintf(titles[count], TITLE_SIZE, "%s", title);
            lengths[count++] = length > 0 ? length : 180;
            title[0] = 0;
            length = 0;
        }
    }
    fclose(file);
    return 1;
}

static long elapsed_ms(void)
{
    return offset_ms + (state == 1 ? now_ms() - started_ms : 0);
}

static void jump(long ms)
{
    offset_ms = ms < 0 ? 0 : ms;
    started_ms = now_ms();
}

static void play_at(int index)
{
    position = index;
    state = count > 0 ? 1 : 0;
    jump(0);
}

/* The clock: at the end of a song Winamp goes on to the next, and stops after the last. */
static void advance(void)
{
    while (state == 1 && count > 0 && elapsed_ms() >= lengths[position] * 1000L)
    {
        long over = elapsed_ms() - lengths[position] * 1000L;
        if (position + 1 >= count) { state = 0; jump(0); return; }
        position++;
        jump(over);
    }
}

static int print_message(unsigned msg, intptr_t wparam, intptr_t lparam)
{
    const char *name = getenv("FRONT_DISPLAY_OUT");
    FILE *out = strcmp(name, "-") == 0 ? stdout : fopen(name, "a");
    if (out == NULL) return 0;
    if (msg == WM_COPYDATA && lparam)
    {
        const COPYDATASTRUCT *data = (const COPYDATASTRUCT *)lparam;
        char text[1024];
        to_utf8(data->lpData, text, sizeof text, data->cbData);
        fprintf(out, "WM_COPYDATA %s\n", text);
    }
    else
        fprintf(out, "%s %d %d\n", msg == WM_USER ? "WM_USER" : "MESSAGE", (int)wparam, (int)lparam);
    if (out == stdout) fflush(out); else fclose(out);
    return 1;
}

static intptr_t winamp_command(int command)
{
    switch (command)
    {
    case 40044: play_at(position > 0 ? position - 1 : 0); break;              /* previous */
    case 40045: if (state == 3) { state = 1; started_ms = now_ms(); } else play_at(position); break;
    case 40046:                                                               /* pause/unpause */
        if (state == 1) { offset_ms = elapsed_ms(); state = 3; }
        else if (state == 3) { state = 1; started_ms = now_ms(); }
        break;
    case 40047: case 40147: state = 0; jump(0); break;                       /* stop, fade-out stop */
    case 40048: play_at(position + 1 < count ? position + 1 : 0); break;     /* next */
    case 40058: volume = volume + 2 > 255 ? 255 : volume + 2; break;
    case 40059: volume = volume - 2 < 0 ? 0 : volume - 2; break;
    case 40144: jump(elapsed_ms() - 5000); break;
    case 40148: jump(elapsed_ms() + 5000); break;
    case 40154: play_at(0); break;                                            /* start of list */
    }
    return 0;
}

static intptr_t winamp_ipc(int data, int id)
{
    switch (id)
    {
    case 0: return 0x5666;                                                    /* version */
    case 101: count = position = state = 0; return 0;                        /* delete playlist */
    case 104: return state;
    case 105: return data == 1 ? (count ? lengths[position] : -1) : (state ? elapsed_ms() : -1);
    case 106: if (!state) return -1; jump(data); return 0;
    case 121: if (data >= 0 && data < count) { position = data; jump(0); } return 0;
    case 122: if (data == -666) return volume; volume = data & 0xFF; return 0;
    case 124: return count;
    case 125: return position;
    case 126: return data == 0 ? 44 : data == 1 ? 128 : 2;
    case 212: return data >= 0 && data < count ? TITLE_ADDRESS + data * TITLE_SIZE : 0;
    }
    return 0;
}

static intptr_t send_message(void *window, unsigned msg, intptr_t wparam, intptr_t lparam)
{
    if (window == FRONT_DISPLAY && getenv("FRONT_DISPLAY_OUT")) return print_message(msg, wparam, lparam);
    if (window != WINAMP || !winamp_exists()) return 0;
    advance();
    if (msg == WM_COMMAND) return winamp_command((int)wparam);
    if (msg == WM_USER) return winamp_ipc((int)wparam, (int)lparam);
    return 0;
}

static void *find_window(const void *class_name, const void *window_name)
{
    char cls[256], title[256];
    to_utf8(class_name, cls, sizeof cls, -1);
    to_utf8(window_name, title, sizeof title, -1);
    if (strcmp(cls, "Winamp v1.x") == 0 && winamp_exists()) return WINAMP;
    if (strcmp(cls, "iTunes") == 0 && getenv("ITUNES_PLAYLIST") && fopen(getenv("ITUNES_PLAYLIST"), "r")) return ITUNES;
    if (strcmp(title, "Front Display") == 0 && getenv("FRONT_DISPLAY_OUT")) return FRONT_DISPLAY;
    return NULL;
}

static void window_text(char *text, size_t size)
{
    advance();
    snprintf(text, size, "%d. %s - Winamp", position + 1, count ? titles[position] : "");
}

void *FindWindowA(const char *c, const char *w) { return find_window(c, w); }
void *FindWindowW(const void *c, const void *w) { return find_window(c, w); }
intptr_t SendMessageA(void *h, unsigned m, intptr_t w, intptr_t l) { return send_message(h, m, w, l); }
intptr_t SendMessageW(void *h, unsigned m, intptr_t w, intptr_t l) { return send_message(h, m, w, l); }

int GetWindowTextLengthA(void *window)
{
    char text[TITLE_SIZE + 32];
    if (window != WINAMP || !winamp_exists()) return 0;
    window_text(text, sizeof text);
    return (int)strlen(text);
}

int GetWindowTextLengthW(void *window) { return GetWindowTextLengthA(window); }

int GetWindowTextA(void *window, char *buffer, int size)
{
    if (window != WINAMP || !winamp_exists() || size <= 0) return 0;
    window_text(buffer, (size_t)size);
    return (int)strlen(buffer);
}

void *OpenProcess(uint32_t access, int inherit, uint32_t process_id) { return (void *)(uintptr_t)(process_id ? process_id : 1); }
int CloseHandle(void *handle) { return handle != NULL; }

/* Winamp's playlist titles, at the addresses IPC_GETPLAYLISTTITLE gives. */
int ReadProcessMemory(void *process, intptr_t address, void *buffer, uint32_t size, uint32_t *read)
{
    long index = (address - TITLE_ADDRESS) / TITLE_SIZE;
    if (process == NULL || !winamp_exists() || index < 0 || index >= count) return 0;
    memset(buffer, 0, size);
    snprintf(buffer, size, "%s", titles[index]);
    if (read) *read = size;
    return 1;
}

/*
 * Plain stand-in for camport-engine.dll, the studio's native engine (a renderer), which can't be
 * had here. It keeps the canvas and the list of sources the studio hands it and draws nothing real:
 * a snapshot is a dark canvas with each visible source as a flat grey rectangle, a recording is a
 * short text file, and the virtual camera is a flag. Built by build.sh into libcamport-engine.so
 * beside CamPort.Client.exe, which Mono loads for "camport-engine.dll".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *type, *name; int visible; float x, y, w, h, volume; int muted; } source;

static source *sources;
static int count, width, height, fps, virtual_on;
static FILE *recording;
static char error[512];

static void fail(const char *message) { snprintf(error, sizeof error, "%s", message); }
static source *at(int index) { return index >= 0 && index < count ? &sources[index] : NULL; }

void cp_diagnostics(const unsigned short *log, const unsigned short *crashes) { (void)log; (void)crashes; }
const char *cp_error(void) { return error; }
const char *cp_record_error(void) { return ""; }

int cp_init(void *window, const char *root, const char *plugin, const char *plugin_data, const char *config, int w, int h, int rate)
{
    (void)window; (void)root; (void)plugin; (void)plugin_data; (void)config;
    width = w; height = h; fps = rate; count = 0;
    return 1;
}

void cp_resize(int w, int h) { (void)w; (void)h; }

int cp_add(const char *type, const char *name, const char *json)
{
    (void)json;
    if (!type || !*type) { fail("Source type is empty."); return 0; }
    source *grown = realloc(sources, (count + 1) * sizeof *sources);
    if (!grown) { fail("Out of memory."); return 0; }
    sources = grown;
    sources[count] = (source){ strdup(type), strdup(name ? name : ""), 1, 0, 0, (float)width, (float)height, 1, 0 };
    count++;
    return 1;
}

void cp_remove(int index)
{
    source *s = at(index);
    if (!s) return;
    free(s->type); free(s->name);
    memmove(s, s + 1, (count - index - 1) * sizeof *s);
    count--;
}

void cp_visible(int index, int visible) { source *s = at(index); if (s) s->visible = visible != 0; }

void cp_transform(int index, float x, float y, float w, float h, float rotation, int mirror, int left, int top, int right, int bottom)
{
    (void)rotation; (void)mirror; (void)left; (void)top; (void)right; (void)bottom;
    source *s = at(index);
    if (s) { s->x = x; s->y = y; s->w = w; s->h = h; }
}

/* Moves the source at index by direction, as Client.Reorder moves its own list. */
void cp_order(int index, int direction)
{
    source *s = at(index), *t = at(index + direction);
    if (!s || !t) return;
    source moved = *s;
    if (direction > 0) memmove(s, s + 1, direction * sizeof *s);
    else memmove(t + 1, t, -direction * sizeof *s);
    *t = moved;
}

void cp_volume(int index, float volume, int muted) { source *s = at(index); if (s) { s->volume = volume; s->muted = muted != 0; } }

int cp_filter(int index, float brightness, float contrast, float saturation, int chroma)
{
    (void)brightness; (void)contrast; (void)saturation; (void)chroma;
    if (!at(index)) { fail("No source at that index."); return 0; }
    return 1;
}

int cp_virtual(int start) { virtual_on = start != 0; return 1; }
int cp_virtual_active(void) { return virtual_on; }

int cp_record(const char *path)
{
    if (recording) { fail("Already recording."); return 0; }
    recording = fopen(path, "wb");
    if (!recording) { fail("The recording file can't be created."); return 0; }
    fprintf(recording, "camport-engine stand-in recording\ncanvas %dx%d @ %d fps\n", width, height, fps);
    for (int i = 0; i < count; i++) fprintf(recording, "source %s\n", sources[i].name);
    return 1;
}

void cp_record_stop(void) { if (recording) { fclose(recording); recording = NULL; } }
int cp_record_active(void) { return recording != NULL; }

void cp_snapshot_begin(void) {}
void cp_snapshot_end(void) {}

/* B,G,R,A rows of the canvas: dark, with each visible source a grey rectangle, later over earlier. */
int cp_snapshot_copy(unsigned char *pixels, int size)
{
    if (!pixels || width <= 0 || height <= 0 || size != width * height * 4) return 0;
    for (int i = 0; i < width * height; i++) memcpy(pixels + i * 4, "\x14\x12\x11\xff", 4);
    for (int n = 0; n < count; n++) {
        source *s = &sources[n];
        if (!s->visible) continue;
        int x0 = s->x < 0 ? 0 : (int)s->x, y0 = s->y < 0 ? 0 : (int)s->y;
        int x1 = s->x + s->w > width ? width : (int)(s->x + s->w), y1 = s->y + s->h > height ? height : (int)(s->y + s->h);
        for (int y = y0; y < y1; y++)
            for (int x = x0; x < x1; x++) { unsigned char *p = pixels + (y * width + x) * 4; p[0] = p[1] = p[2] = 0x80; p[3] = 0xff; }
    }
    return 1;
}

int cp_source_ready(int index) { source *s = at(index); return s && s->visible; }
double cp_fps(void) { return fps; }

void cp_shutdown(void)
{
    cp_record_stop();
    for (int i = 0; i < count; i++) { free(sources[i].type); free(sources[i].name); }
    free(sources);
    sources = NULL; count = width = height = fps = virtual_on = 0;
}

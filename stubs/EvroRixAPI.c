/* A plain stand-in for the native EvroRix engine, not the engine: no camera, tracker or on-screen
 * display runs here. It exports the calls that src/DalneVel.cs makes and answers them from a
 * settings file that says what the camera sees:
 *   camera WIDTH HEIGHT
 *   object X Y Z ANGLE LONGAXIS SHORTAXIS QUALITY RRGGBB [PX PY ROTATION]   (X, Y: 0 to 1 from top-left)
 *   event FRAME TYPE NUMBER PARAMETER                                      (TYPE 0 button, 1 shake, 2 slider)
 * and '#' starts a comment. Build: gcc -shared -fPIC -o libEvroRixAPI.so EvroRixAPI.c */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_OBJECTS 255

typedef int (*EventCallback)(void *userData, int eventType, int eventNumber, float eventParameter);

typedef struct {
    float x, y, z, angle, longAxis, shortAxis, quality, px, py, rotation;
    uint32_t color;
} TrackedObject;

typedef struct {
    uint32_t frame;
    int type, number;
    float parameter;
} Event;

typedef struct {
    unsigned char *data;
    size_t size;
} Image;

typedef struct {
    uint32_t width, height, frameNumber;
    TrackedObject objects[MAX_OBJECTS];
    int fileObjects, tracked;
    Event *events;
    int eventCount;
    EventCallback callback;
    void *userData;
    unsigned char opticalFlow, trackingSound, show, fullScreen, showPosBlob, showPosMarked, alwaysOnTop;
    float minObjectSize, osdX, osdY;
    int opacity, osdSize;
    Image *images;
    int imageCount;
    uint32_t *overlay, *frame;
} Engine;

/* The wrapper hands strings on as UTF-16 (CharSet.Unicode); fopen wants a narrow path. */
static char *narrow(const uint16_t *wide)
{
    size_t units = 0;
    while (wide[units])
        units++;
    size_t inLeft = units * 2, outLeft = units * 3 + 1;
    char *in = (char *)wide, *path = calloc(outLeft, 1), *out = path;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    return path;
}

static FILE *openWide(const uint16_t *fileName)
{
    char *path = narrow(fileName);
    FILE *file = fopen(path, "rb");
    free(path);
    return file;
}

static int isTracked(Engine *engine, int controller)
{
    return controller >= 0 && controller < engine->tracked;
}

static int isImage(Engine *engine, int index)
{
    return index >= 0 && index < engine->imageCount;
}

/* A tracked slot that an `object` line of the settings file fills. */
static int isFromFile(Engine *engine, int controller)
{
    return isTracked(engine, controller) && controller < engine->fileObjects;
}

static int isVisible(Engine *engine, int controller)
{
    return isFromFile(engine, controller) && engine->objects[controller].longAxis >= engine->minObjectSize;
}

static void freeImages(Engine *engine)
{
    for (int i = 0; i < engine->imageCount; i++)
        free(engine->images[i].data);
    free(engine->images);
    engine->images = NULL;
    engine->imageCount = 0;
}

static int addImage(Engine *engine, unsigned char *data, size_t size)
{
    engine->images = realloc(engine->images, (engine->imageCount + 1) * sizeof(Image));
    engine->images[engine->imageCount].data = data;
    engine->images[engine->imageCount].size = size;
    return engine->imageCount++;
}

void CTCloseHandle(void *handle, unsigned char shutDownServer)
{
    Engine *engine = handle;
    if (!engine)
        return;
    freeImages(engine);
    free(engine->events);
    free(engine->overlay);
    free(engine->frame);
    free(engine);
}

uint32_t CTOpenHandleAndLoad(const uint16_t *fileName, void **handle)
{
    *handle = NULL;
    FILE *file = openWide(fileName);
    if (!file)
        return 1;
    Engine *engine = calloc(1, sizeof(Engine));
    /* As the wrapper says of the engine, the handle is written even when loading then fails;
     * after a failure it is no longer valid. */
    *handle = engine;
    engine->opacity = 100;
    char line[512];
    while (fgets(line, sizeof line, file)) {
        char *comment = strchr(line, '#');
        if (comment)
            *comment = '\0';
        TrackedObject o = {0};
        Event e;
        if (sscanf(line, " camera %u %u", &engine->width, &engine->height) == 2)
            continue;
        if (sscanf(line, " object %f %f %f %f %f %f %f %x %f %f %f", &o.x, &o.y, &o.z, &o.angle, &o.longAxis,
                   &o.shortAxis, &o.quality, &o.color, &o.px, &o.py, &o.rotation) >= 8) {
            if (engine->fileObjects < MAX_OBJECTS)
                engine->objects[engine->fileObjects++] = o;
        } else if (sscanf(line, " event %u %d %d %f", &e.frame, &e.type, &e.number, &e.parameter) == 4) {
            engine->events = realloc(engine->events, (engine->eventCount + 1) * sizeof(Event));
            engine->events[engine->eventCount++] = e;
        }
    }
    fclose(file);
    if (engine->width == 0 || engine->height == 0) {
        CTCloseHandle(engine, 0);
        return 5;
    }
    engine->tracked = engine->fileObjects;
    engine->frame = calloc((size_t)engine->width * engine->height, sizeof(uint32_t));
    return 0;
}

uint32_t CTSetEventCallbackFunction(void *handle, EventCallback callback, void *userData)
{
    Engine *engine = handle;
    engine->callback = callback;
    engine->userData = userData;
    return 0;
}

unsigned char CTIsActive(void *handle)
{
    for (int i = 0; i < MAX_OBJECTS; i++)
        if (isVisible(handle, i))
            return 1;
    return 0;
}

unsigned char CTGetNumberOfObjects(void *handle)
{
    return ((Engine *)handle)->tracked;
}

void CTSetNumberOfObjects(void *handle, int number)
{
    ((Engine *)handle)->tracked = number < 0 ? 0 : number > MAX_OBJECTS ? MAX_OBJECTS : number;
}

unsigned char CTGetControllerPointer(void *handle, int controller, unsigned char *active, unsigned char *visible,
                                     float *x, float *y, float *z, float *angle, float *longAxis, float *shortAxis,
                                     float *quality, uint32_t *color)
{
    Engine *engine = handle;
    TrackedObject none = {0};
    int fromFile = isFromFile(engine, controller);
    TrackedObject *o = fromFile ? &engine->objects[controller] : &none;
    *active = fromFile;
    *visible = isVisible(engine, controller);
    *x = o->x;
    *y = o->y;
    *z = o->z;
    *angle = o->angle;
    *longAxis = o->longAxis;
    *shortAxis = o->shortAxis;
    *quality = o->quality;
    *color = o->color;
    return isTracked(engine, controller);
}

unsigned char CTGetControllerColor(void *handle, int controller, uint32_t *color)
{
    Engine *engine = handle;
    *color = isTracked(engine, controller) ? engine->objects[controller].color : 0;
    return isTracked(engine, controller);
}

unsigned char CTSetMinObjectSize(void *handle, float size)
{
    if (size < 0)
        return 0;
    ((Engine *)handle)->minObjectSize = size;
    return 1;
}

unsigned char CTEnableOpticalFlow(void *handle, unsigned char enable)
{
    ((Engine *)handle)->opticalFlow = enable;
    return 1;
}

unsigned char CTGetControllerOpticalFlow(void *handle, int controller, float *px, float *py, float *rotation)
{
    Engine *engine = handle;
    int known = engine->opticalFlow && isFromFile(engine, controller);
    *px = known ? engine->objects[controller].px : 0;
    *py = known ? engine->objects[controller].py : 0;
    *rotation = known ? engine->objects[controller].rotation : 0;
    return known;
}

unsigned char CTSetLockingArea(void *handle, int controller, float x, float y, int imageIndex, float imageSize)
{
    return isTracked(handle, controller) && isImage(handle, imageIndex);
}

unsigned char CTSetZAxisMeter(void *handle, int controller, unsigned char visible, float span, unsigned char rotates,
                              unsigned char scales, float x, float y, float size)
{
    return isTracked(handle, controller);
}

void CTEnableTrackingSound(void *handle, unsigned char enable)
{
    ((Engine *)handle)->trackingSound = enable;
}

unsigned char CTOSDSetOpacity(void *handle, int percent)
{
    if (percent < 0 || percent > 100)
        return 0;
    ((Engine *)handle)->opacity = percent;
    return 1;
}

unsigned char CTOSDSetPosition(void *handle, float x, float y)
{
    Engine *engine = handle;
    if (x < 0 || x > 1 || y < 0 || y > 1)
        return 0;
    engine->osdX = x;
    engine->osdY = y;
    return 1;
}

void CTSetShowState(void *handle, unsigned char show, unsigned char fullScreen)
{
    ((Engine *)handle)->show = show;
    ((Engine *)handle)->fullScreen = fullScreen;
}

void CTDisplaySetOSDParams(void *handle, unsigned char showPosBlob, unsigned char showPosMarked)
{
    ((Engine *)handle)->showPosBlob = showPosBlob;
    ((Engine *)handle)->showPosMarked = showPosMarked;
}

void *CTOSDSetAlwaysOnTop(void *handle, unsigned char alwaysOnTop)
{
    ((Engine *)handle)->alwaysOnTop = alwaysOnTop;
    return NULL;
}

void *CTOSDSetSize(void *handle, int size)
{
    ((Engine *)handle)->osdSize = size;
    return NULL;
}

int CTImageLoadImageFile(void *handle, const uint16_t *fileName)
{
    FILE *file = openWide(fileName);
    if (!file)
        return -1;
    size_t size = 0, got;
    unsigned char *data = NULL, chunk[4096];
    while ((got = fread(chunk, 1, sizeof chunk, file)) > 0) {
        data = realloc(data, size + got);
        memcpy(data + size, chunk, got);
        size += got;
    }
    fclose(file);
    return addImage(handle, data, size);
}

int CTImageLoadImageBuffer(void *handle, const uint32_t *buffer, int width, int height)
{
    if (width <= 0 || height <= 0)
        return -1;
    size_t size = (size_t)width * height * sizeof(uint32_t);
    unsigned char *data = malloc(size);
    memcpy(data, buffer, size);
    return addImage(handle, data, size);
}

unsigned char CTImageSetOverlayImage(void *handle, int index)
{
    return isImage(handle, index);
}

void CTImageSetOverlayBuffer(void *handle, const uint32_t *buffer)
{
    Engine *engine = handle;
    size_t size = (size_t)engine->width * engine->height * sizeof(uint32_t);
    engine->overlay = realloc(engine->overlay, size);
    memcpy(engine->overlay, buffer, size);
}

unsigned char CTImageSetControllerImage(void *handle, int controller, int imageIndex, float scale,
                                        unsigned char scaleToController, unsigned char rotate)
{
    return isTracked(handle, controller) && isImage(handle, imageIndex);
}

unsigned char CTImageClearAllImages(void *handle)
{
    freeImages(handle);
    return 1;
}

void CTGetCameraResolution(void *handle, uint32_t *width, uint32_t *height)
{
    *width = ((Engine *)handle)->width;
    *height = ((Engine *)handle)->height;
}

uint32_t CTGetFrameNumber(void *handle)
{
    return ((Engine *)handle)->frameNumber;
}

void *CTGetCameraFrame(void *handle, uint32_t *width, uint32_t *height)
{
    Engine *engine = handle;
    engine->frameNumber++;
    for (int i = 0; i < engine->eventCount; i++)
        if (engine->events[i].frame == engine->frameNumber && engine->callback)
            engine->callback(engine->userData, engine->events[i].type, engine->events[i].number,
                             engine->events[i].parameter);
    uint32_t w = engine->width, h = engine->height;
    memset(engine->frame, 0, (size_t)w * h * sizeof(uint32_t));
    for (int i = 0; i < engine->tracked; i++) {
        if (!isVisible(engine, i))
            continue;
        float column = engine->objects[i].x * w, row = engine->objects[i].y * h;
        if (column >= 0 && column < w && row >= 0 && row < h)
            engine->frame[(h - 1 - (uint32_t)row) * w + (uint32_t)column] = engine->objects[i].color;
    }
    *width = w;
    *height = h;
    return engine->frame;
}

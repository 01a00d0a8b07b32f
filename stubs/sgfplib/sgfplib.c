/* Stand-in for the SecuGen fingerprint reader's native driver (sgfplib), called by SGFingerPrintManager
   (SecuGen.FDxSDKPro.Windows) through DllImport("sgfplib"). One reader; the finger on it is the image file named by the
   environment variable RALLENO_FINGER: a binary PGM (P5, 300 x 400, maxval 255, no comments in the header).
   Unset or unreadable: no finger, GetImage times out. Quality, template and match are computed from the image:
   the template is the ridge orientation of each 20 x 20 block, two templates match when their mean orientation
   difference over the blocks both cover is small enough for the security level. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <unistd.h>

#define DEV_NAME 5      /* SGFPMDeviceName.DEV_FDU04 */
#define DEV_ID 0
#define WIDTH 300
#define HEIGHT 400
#define BLK 20
#define BW (WIDTH / BLK)
#define BH (HEIGHT / BLK)
#define TPL_SIZE (6 + BW * BH)
#define BACKGROUND 255

enum { ERR_NONE = 0, ERR_FUNCTION_FAILED = 2, ERR_INVALID_PARAM = 3, ERR_TIME_OUT = 54, ERR_DEVICE_NOT_FOUND = 55,
       ERR_INVALID_TEMPLATE1 = 103, ERR_INVALID_TEMPLATE2 = 104 };

typedef struct
{
    int initialized, opened, led, smartCapture, capturing;
} SGFPM;

SGFPM *SGFPM_Create(void)
{
    return calloc(1, sizeof(SGFPM));
}

void SGFPM_Destroy(SGFPM *h)
{
    free(h);
}

int SGFPM_EnumerateDevice(SGFPM *h, int max, int *count, int *devName, int *devId, unsigned char *devSN)
{
    *count = max > 0 ? 1 : 0;
    if (*count)
    {
        devName[0] = DEV_NAME;
        devId[0] = DEV_ID;
        memcpy(devSN, "SGSTANDIN0000001", 16);
    }
    return ERR_NONE;
}

int SGFPM_Init(SGFPM *h, int devName)
{
    if (devName != DEV_NAME && devName != 255)
        return ERR_DEVICE_NOT_FOUND;
    h->initialized = 1;
    return ERR_NONE;
}

int SGFPM_OpenDevice(SGFPM *h, int devId)
{
    if (!h->initialized)
        return ERR_FUNCTION_FAILED;
    if (devId != DEV_ID && devId != 0x255)
        return ERR_DEVICE_NOT_FOUND;
    h->opened = 1;
    return ERR_NONE;
}

int SGFPM_GetMaxTemplateSize(SGFPM *h, int *size)
{
    *size = TPL_SIZE;
    return ERR_NONE;
}

int SGFPM_SetFlag(SGFPM *h, int which, int on)
{
    if (!h->opened)
        return ERR_FUNCTION_FAILED;
    if (which == 0) h->led = on;
    else if (which == 1) h->smartCapture = on;
    else h->capturing = on;
    return ERR_NONE;
}

/* the finger on the reader: RALLENO_FINGER's PGM */
static int readFinger(unsigned char *image)
{
    const char *path = getenv("RALLENO_FINGER");
    FILE *f;
    int w, hgt, maxval, ok = 0;
    if (path == NULL || (f = fopen(path, "rb")) == NULL)
        return 0;
    if (fscanf(f, "P5 %d %d %d", &w, &hgt, &maxval) == 3 && w == WIDTH && hgt == HEIGHT && maxval == 255 && fgetc(f) != EOF)
        ok = fread(image, 1, WIDTH * HEIGHT, f) == WIDTH * HEIGHT;
    fclose(f);
    return ok;
}

int SGFPM_GetImage(SGFPM *h, unsigned char *image, int size)
{
    if (!h->opened)
        return ERR_FUNCTION_FAILED;
    if (size < WIDTH * HEIGHT)
        return ERR_INVALID_PARAM;
    if (!readFinger(image))
    {
        usleep(100000);  /* one frame without a finger */
        return ERR_TIME_OUT;
    }
    return ERR_NONE;
}

/* orientation (0..179 degrees) of block (bx, by), or BACKGROUND when the block has no ridges */
static int blockOrientation(const unsigned char *img, int w, int bx, int by)
{
    double gxx = 0, gyy = 0, gxy = 0, sum = 0, sum2 = 0;
    int n = 0;
    for (int y = by * BLK; y < by * BLK + BLK; y++)
        for (int x = bx * BLK; x < bx * BLK + BLK; x++)
        {
            double v = img[y * w + x];
            sum += v;
            sum2 += v * v;
            n++;
            if (x == 0 || y == 0 || x == w - 1 || y == HEIGHT - 1)
                continue;
            double gx = img[y * w + x + 1] - img[y * w + x - 1];
            double gy = img[(y + 1) * w + x] - img[(y - 1) * w + x];
            gxx += gx * gx;
            gyy += gy * gy;
            gxy += gx * gy;
        }
    double var = sum2 / n - (sum / n) * (sum / n);
    double coherence = sqrt((gxx - gyy) * (gxx - gyy) + 4 * gxy * gxy) / (gxx + gyy + 1e-9);
    if (var < 400 || coherence < 0.3)
        return BACKGROUND;
    /* the ridge runs across the gradient */
    double deg = (0.5 * atan2(2 * gxy, gxx - gyy)) * 180 / M_PI + 90;
    return ((int)lround(deg) % 180 + 180) % 180;
}

int SGFPM_GetImageQuality(SGFPM *h, int w, int hgt, const unsigned char *image, int size, int *quality)
{
    int ridges = 0;
    if (w != WIDTH || hgt != HEIGHT || size < WIDTH * HEIGHT)
        return ERR_INVALID_PARAM;
    for (int by = 0; by < BH; by++)
        for (int bx = 0; bx < BW; bx++)
            ridges += blockOrientation(image, w, bx, by) != BACKGROUND;
    *quality = ridges * 100 / (BW * BH);
    return ERR_NONE;
}

/* image may be template: the template is built aside, then written */
int SGFPM_CreateTemplate(SGFPM *h, const unsigned char *image, int size, unsigned char *tpl, int tplSize)
{
    unsigned char t[TPL_SIZE] = { 'S', 'G', 'T', '1', BW, BH };
    if (!h->opened)
        return ERR_FUNCTION_FAILED;
    if (size < WIDTH * HEIGHT || tplSize < TPL_SIZE)
        return ERR_INVALID_PARAM;
    for (int by = 0; by < BH; by++)
        for (int bx = 0; bx < BW; bx++)
            t[6 + by * BW + bx] = (unsigned char)blockOrientation(image, WIDTH, bx, by);
    memcpy(tpl, t, TPL_SIZE);
    return ERR_NONE;
}

int SGFPM_MatchTemplate(SGFPM *h, const unsigned char *t1, int size1, const unsigned char *t2, int size2, int level, int *matched)
{
    int both = 0, fg = 0;
    double diff = 0;
    *matched = 0;
    if (size1 < TPL_SIZE || memcmp(t1, "SGT1", 4) != 0 || t1[4] != BW || t1[5] != BH)
        return ERR_INVALID_TEMPLATE1;
    if (size2 < TPL_SIZE || memcmp(t2, "SGT1", 4) != 0 || t2[4] != BW || t2[5] != BH)
        return ERR_INVALID_TEMPLATE2;
    for (int i = 6; i < TPL_SIZE; i++)
    {
        fg += (t1[i] != BACKGROUND) + (t2[i] != BACKGROUND);
        if (t1[i] == BACKGROUND || t2[i] == BACKGROUND)
            continue;
        int d = abs(t1[i] - t2[i]);
        diff += d < 90 ? d : 180 - d;
        both++;
    }
    /* enough shared ridge area, and mean orientation difference under 30 - 3 * level degrees */
    *matched = both > 0 && 2 * both * 100 / fg >= 50 && diff / both < 30 - 3 * level;
    return ERR_NONE;
}

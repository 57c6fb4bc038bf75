/* Stand-in for the HCE300 magnetic stripe reader (HCE300_API.dll): the exports HCE300_Operator
   calls, on tracks 1 to 3 of the card in simcard.h. Codes: 0 done, -10 not open, -11 already open,
   -13 wrong argument. */
#include "simcard.h"

static int openPort;

int HCE300_Open(int port)
{
    if (port < 1 || port > 4)
        return -13;
    if (openPort != 0)
        return -11;
    openPort = port;
    return 0;
}

int HCE300_Close(void)
{
    if (openPort == 0)
        return -10;
    openPort = 0;
    return 0;
}

static unsigned char *track(int trackNo)
{
    return card + CARD_BLOCKS * BLOCK_BYTES + (trackNo - 1) * TRACK_BYTES;
}

int HCE300_Read(int TrackNo, unsigned char *ReadData)
{
    if (openPort == 0)
        return -10;
    if (TrackNo < 1 || TrackNo > 3)
        return -13;
    card_load();
    memcpy(ReadData, track(TrackNo), TRACK_BYTES);
    return 0;
}

/* The text handed in is read up to its NUL, at most a track less its own NUL. */
int HCE300_Write(int TrackNo, const unsigned char *WriteData)
{
    if (openPort == 0)
        return -10;
    if (TrackNo < 1 || TrackNo > 3)
        return -13;
    card_load();
    memset(track(TrackNo), 0, TRACK_BYTES);
    memcpy(track(TrackNo), WriteData, strnlen((const char *)WriteData, TRACK_BYTES - 1));
    card_save();
    return 0;
}

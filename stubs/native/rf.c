/* Stand-in for the Mifare M1 readers driven through the rf_* exports (mwhrf_bj.dll on USB, mwrf32.dll
   and MT_32.dll on a serial port): the exports the operators call, working on the card in
   simcard.h. The same file is built under each of those names. */
#include "simcard.h"

static int device;
static int nextDevice;
/* The reader's key slots: rf_load_key fills the one its mode names, rf_authentication uses it. */
#define KEY_SLOTS 8
static unsigned char loadedKeys[KEY_SLOTS][CARD_BLOCKS / 4][6];

static int open_device(void)
{
    device = ++nextDevice;
    selected = 0;
    authSector = -1;
    return device;
}

static int is_open(int icdev)
{
    return device != 0 && icdev == device;
}

static int close_device(int icdev)
{
    if (!is_open(icdev))
        return -1;
    device = 0;
    selected = 0;
    return 0;
}

int rf_usbopen(void)
{
    return open_device();
}

int rf_init(int port, int baud)
{
    static const int bauds[] = {9600, 19200, 38400, 57600, 115200};
    size_t i;
    if (port < 0)
        return -1;
    for (i = 0; i < sizeof bauds / sizeof bauds[0]; i++)
        if (baud == bauds[i])
            return open_device();
    return -1;
}

short rf_usbclose(int icdev)
{
    return (short)close_device(icdev);
}

short rf_exit(int icdev)
{
    return (short)close_device(icdev);
}

short rf_beep(int icdev, int msec)
{
    return is_open(icdev) && msec >= 0 ? 0 : -1;
}

short rf_card(int icdev, int mode, unsigned char *snr)
{
    if (!is_open(icdev))
        return -1;
    return (short)m1_select(snr);
}

static int is_key_slot(int icdev, int mode, int secnr)
{
    return is_open(icdev) && mode >= 0 && mode < KEY_SLOTS && is_sector(secnr);
}

short rf_load_key(int icdev, int mode, int secnr, const unsigned char *keybuff)
{
    if (!is_key_slot(icdev, mode, secnr))
        return -1;
    memcpy(loadedKeys[mode][secnr], keybuff, 6);
    return 0;
}

short rf_authentication(int icdev, int mode, int secnr)
{
    if (!is_key_slot(icdev, mode, secnr))
        return -1;
    return (short)m1_authenticate(secnr, loadedKeys[mode][secnr]);
}

short rf_read(int icdev, int blocknr, unsigned char *databuff)
{
    if (!is_open(icdev))
        return -1;
    return (short)m1_read(blocknr, databuff);
}

short rf_write(int icdev, int blocknr, const unsigned char *databuff)
{
    if (!is_open(icdev))
        return -1;
    return (short)m1_write(blocknr, databuff);
}

/* len bytes in, 2 * len hex characters out. */
short hex_a(const unsigned char *hex, unsigned char *asc, int len)
{
    if (len < 0)
        return -1;
    to_hex(hex, asc, len);
    return 0;
}

/* len hex characters in, len / 2 bytes out. */
short a_hex(const unsigned char *asc, unsigned char *hex, int len)
{
    if (len < 0)
        return -1;
    return from_hex(asc, hex, len / 2) == len / 2 ? 0 : -1;
}

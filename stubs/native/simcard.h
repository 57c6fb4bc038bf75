/* The card in front of every reader stand-in: one Mifare 1K card (16 sectors of 4 blocks of 16
   bytes, each sector's last block holding key A, access bits and key B) and the three tracks of a
   magnetic stripe, kept in one file so that all readers and all requests see the same card. The
   file is $SIMCARD_FILE, or /tmp/simcard.bin, made blank on first use. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CARD_BLOCKS 64
#define BLOCK_BYTES 16
#define TRACK_BYTES 128
#define FILE_BYTES (CARD_BLOCKS * BLOCK_BYTES + 3 * TRACK_BYTES)

static unsigned char card[FILE_BYTES];
static int selected;
static int authSector = -1;

static const char *card_path(void)
{
    const char *path = getenv("SIMCARD_FILE");
    return path != NULL && *path != '\0' ? path : "/tmp/simcard.bin";
}

static void card_save(void)
{
    FILE *f = fopen(card_path(), "wb");
    if (f == NULL)
        return;
    fwrite(card, 1, FILE_BYTES, f);
    fclose(f);
}

static void card_load(void)
{
    static const unsigned char uid[5] = {0x3A, 0x5C, 0x91, 0x07, 0x3A ^ 0x5C ^ 0x91 ^ 0x07};
    static const unsigned char trailer[BLOCK_BYTES] = {0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x07,
                                                      0x80, 0x69, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
    FILE *f = fopen(card_path(), "rb");
    size_t got = 0;
    int block;
    if (f != NULL) {
        got = fread(card, 1, FILE_BYTES, f);
        fclose(f);
    }
    if (got == FILE_BYTES)
        return;
    memset(card, 0, FILE_BYTES);
    memcpy(card, uid, sizeof uid);
    for (block = 3; block < CARD_BLOCKS; block += 4)
        memcpy(card + block * BLOCK_BYTES, trailer, BLOCK_BYTES);
    card_save();
}

/* Selects the card: its serial number (4 bytes) goes to serial, and no sector is open yet. */
static int m1_select(unsigned char *serial)
{
    card_load();
    memcpy(serial, card, 4);
    selected = 1;
    authSector = -1;
    return 0;
}

static int is_sector(int sector)
{
    return sector >= 0 && sector < CARD_BLOCKS / 4;
}

/* Opens sector for reading and writing when key is its key A. */
static int m1_authenticate(int sector, const unsigned char *key)
{
    authSector = -1;
    if (!selected || !is_sector(sector))
        return 1;
    card_load();
    if (memcmp(card + (sector * 4 + 3) * BLOCK_BYTES, key, 6) != 0)
        return 1;
    authSector = sector;
    return 0;
}

static int m1_block_open(int block)
{
    return selected && block >= 0 && block < CARD_BLOCKS && block / 4 == authSector;
}

static int m1_read(int block, unsigned char *data)
{
    if (!m1_block_open(block))
        return 1;
    card_load();
    memcpy(data, card + block * BLOCK_BYTES, BLOCK_BYTES);
    return 0;
}

static int m1_write(int block, const unsigned char *data)
{
    if (!m1_block_open(block))
        return 1;
    card_load();
    memcpy(card + block * BLOCK_BYTES, data, BLOCK_BYTES);
    card_save();
    return 0;
}

static int hex_digit(unsigned char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    return -1;
}

/* Turns len bytes into 2 * len hex characters, with no terminating NUL. */
static void to_hex(const unsigned char *bytes, unsigned char *text, int len)
{
    static const char digits[] = "0123456789ABCDEF";
    int i;
    for (i = 0; i < len; i++) {
        text[2 * i] = digits[bytes[i] >> 4];
        text[2 * i + 1] = digits[bytes[i] & 0x0F];
    }
}

/* Turns up to max pairs of hex characters into bytes, stopping at the first that is not a pair of
   hex digits; returns how many bytes it wrote. */
static int from_hex(const unsigned char *text, unsigned char *bytes, int max)
{
    int i;
    for (i = 0; i < max; i++) {
        int high = hex_digit(text[2 * i]);
        int low = high < 0 ? -1 : hex_digit(text[2 * i + 1]);
        if (low < 0)
            break;
        bytes[i] = (unsigned char)(high << 4 | low);
    }
    return i;
}

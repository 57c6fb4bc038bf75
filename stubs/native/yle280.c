/* Stand-in for the YLE280 M1 reader (YLE280_API.dll): the exports YLE280_M1_Operator calls, working
   on the card in simcard.h. */
#include "simcard.h"

static int opened;
static unsigned char transKeys[CARD_BLOCKS / 4][6];

/* A port that is already open can't be opened again until it is closed. */
int YLE280_Open(int inComPort)
{
    if (inComPort < 0 || opened)
        return 1;
    opened = 1;
    selected = 0;
    return 0;
}

int YLE280_Close(void)
{
    if (!opened)
        return 1;
    opened = 0;
    selected = 0;
    return 0;
}

int YLE280_GetSerialNo(unsigned char *serialNoBuff)
{
    return opened ? m1_select(serialNoBuff) : 1;
}

int YLE280_SelectCard(unsigned char *serialNoBuff)
{
    if (!opened || !selected)
        return 1;
    authSector = -1;
    return 0;
}

int YLE280_PlayBuzzer(int inTime)
{
    return opened && inTime >= 0 ? 0 : 1;
}

/* A card whose authentication failed has fallen back to idle and does not answer the halt. */
int YLE280_HaltCard(void)
{
    if (!opened || !selected || authSector < 0)
        return 1;
    selected = 0;
    authSector = -1;
    return 0;
}

/* Hex text in, up to its NUL; a byte out for each pair of hex digits. */
int UB_Str2Hex(const unsigned char *inStr, unsigned char *outHex)
{
    return from_hex(inStr, outHex, (int)(strlen((const char *)inStr) / 2));
}

/* inLen bytes in, 2 * inLen hex characters out. */
int UB_Hex2Str(const unsigned char *inHex, int inLen, unsigned char *outStr)
{
    if (inLen < 0)
        return 1;
    to_hex(inHex, outStr, inLen);
    return 0;
}

int YLE280_TransKey(int inSectorNo, const unsigned char *inKeybuff)
{
    if (!opened || !is_sector(inSectorNo))
        return 1;
    memcpy(transKeys[inSectorNo], inKeybuff, 6);
    return 0;
}

int YLE280_Authentication(int inSectorNo, int inBlockNo, int inMode)
{
    if (!opened || !is_sector(inSectorNo) || inBlockNo / 4 != inSectorNo)
        return 1;
    return m1_authenticate(inSectorNo, transKeys[inSectorNo]);
}

int YLE280_ReadBlock(int inBlockNo, unsigned char *readBuff, int inMode)
{
    return opened ? m1_read(inBlockNo, readBuff) : 1;
}

/* writeBuff is one whole block. */
int YLE280_WriteBlock(int inBlockNo, const unsigned char *writeBuff, int inMode)
{
    return opened ? m1_write(inBlockNo, writeBuff) : 1;
}

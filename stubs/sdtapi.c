/* Stand-in for the ID-card reader's native library (sdtapi): the reader is a device and is not
 * rebuilt here. The stand-in reader sits on the port SDTAPI_PORT (1 when unset), and the card
 * lying on it is the file SDTAPI_CARD (card.bin in the current directory when unset), holding the
 * 192-byte base record. Each function gives 1 for success and 0 for failure. */
#include <stdio.h>
#include <stdlib.h>

static const char *card_path(void)
{
    const char *path = getenv("SDTAPI_CARD");
    return path ? path : "card.bin";
}

int InitComm(int port)
{
    const char *reader = getenv("SDTAPI_PORT");
    return port == (reader ? atoi(reader) : 1);
}

int Authenticate(void)
{
    FILE *card = fopen(card_path(), "rb");
    if (!card)
        return 0;
    fclose(card);
    return 1;
}

int ReadBaseMsg(unsigned char *msg, int *len)
{
    FILE *card = fopen(card_path(), "rb");
    size_t got;
    if (!card)
        return 0;
    got = fread(msg, 1, 192, card);
    fclose(card);
    if (got < 192)
        return 0;
    *len = 192;
    return 1;
}

int CloseComm(void)
{
    return 1;
}

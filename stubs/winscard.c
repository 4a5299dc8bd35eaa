/* Stand-in for winscard.dll (PC/SC), with the calls that PCSCCardReaderOperation makes. Readers are
   the files of $POS_DEVICES/readers, each holding the hex UID of the card on it (empty: no card).
   A card answers GET UID (FF CA 00 00 00) with its UID and 90 00, anything else with 6A 81. */
#include "devices.h"

#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008
#define SCARD_E_UNKNOWN_READER 0x80100009
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002E
#define SCARD_W_REMOVED_CARD 0x80100069

typedef struct {
    unsigned char uid[64];
    uint32_t length;
} Card;

int32_t SCardEstablishContext(uint32_t scope, void *reserved1, void *reserved2, uintptr_t *context)
{
    *context = 1;
    return 0;
}

int32_t SCardReleaseContext(uintptr_t context) { return 0; }

/* Each name ended by a NUL, then one more NUL; only the size when readers is NULL. */
int32_t SCardListReadersA(uintptr_t context, const char *groups, char *readers, uint32_t *size)
{
    char names[64][256];
    int n = list_devices("readers", names, 64);
    uint32_t need = 1;
    if (n == 0)
        return SCARD_E_NO_READERS_AVAILABLE;
    for (int i = 0; i < n; i++)
        need += strlen(names[i]) + 1;
    if (readers && *size < need)
        return SCARD_E_INSUFFICIENT_BUFFER;
    *size = need;
    if (readers) {
        for (int i = 0; i < n; i++)
            readers = stpcpy(readers, names[i]) + 1;
        *readers = 0;
    }
    return 0;
}

int32_t SCardConnectA(uintptr_t context, const char *reader, uint32_t shareMode, uint32_t protocols, Card **card,
                      uint32_t *activeProtocol)
{
    char path[512];
    unsigned int byte;
    Card read = { { 0 }, 0 };
    device_path("readers", reader, path, sizeof path);
    FILE *file = fopen(path, "r");
    if (!file)
        return SCARD_E_UNKNOWN_READER;
    while (read.length < sizeof read.uid && fscanf(file, "%2x", &byte) == 1)
        read.uid[read.length++] = byte;
    fclose(file);
    if (read.length == 0)
        return SCARD_W_REMOVED_CARD;
    *card = malloc(sizeof read);
    **card = read;
    *activeProtocol = 2;
    return 0;
}

int32_t SCardTransmit(Card *card, const void *sendPci, const unsigned char *send, uint32_t sendLength,
                      void *recvPci, unsigned char *recv, uint32_t *recvLength)
{
    static const unsigned char getUid[] = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
    if (*recvLength < card->length + 2)
        return SCARD_E_INSUFFICIENT_BUFFER;
    if (sendLength == sizeof getUid && memcmp(send, getUid, sizeof getUid) == 0) {
        memcpy(recv, card->uid, card->length);
        recv[card->length] = 0x90;
        recv[card->length + 1] = 0x00;
        *recvLength = card->length + 2;
    } else {
        recv[0] = 0x6A;
        recv[1] = 0x81;
        *recvLength = 2;
    }
    return 0;
}

int32_t SCardDisconnect(Card *card, uint32_t disposition)
{
    free(card);
    return 0;
}

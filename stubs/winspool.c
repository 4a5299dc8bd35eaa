/* Stand-in for winspool.drv, the Windows print spooler, with the calls that WinSpool makes. The
   installed printers are the files of $POS_DEVICES/printers; each job's bytes go to the end of one. */
#include "devices.h"

typedef struct {
    char *pPrinterName;
    char *pServerName;
    uint32_t Attributes;
} PRINTER_INFO_4;

/* Level 4 only: the entries, then their names. */
int EnumPrintersA(uint32_t flags, const char *name, uint32_t level, unsigned char *buffer, uint32_t size,
                  uint32_t *needed, uint32_t *returned)
{
    char names[64][256];
    int n = list_devices("printers", names, 64);
    uint32_t total = n * sizeof(PRINTER_INFO_4);
    for (int i = 0; i < n; i++)
        total += strlen(names[i]) + 1;
    *needed = total;
    *returned = 0;
    if (size < total)
        return 0;
    PRINTER_INFO_4 *info = (PRINTER_INFO_4 *)buffer;
    char *text = (char *)(info + n);
    for (int i = 0; i < n; i++) {
        info[i].pPrinterName = strcpy(text, names[i]);
        info[i].pServerName = NULL;
        info[i].Attributes = 0;
        text += strlen(names[i]) + 1;
    }
    *returned = n;
    return 1;
}

/* The handle is the path of the printer's file. */
int OpenPrinterA(const char *name, char **printer, void *defaults)
{
    char path[512];
    device_path("printers", name, path, sizeof path);
    FILE *file = fopen(path, "r");
    if (!file)
        return 0;
    fclose(file);
    *printer = strdup(path);
    return 1;
}

int ClosePrinter(char *printer)
{
    free(printer);
    return 1;
}

int StartDocPrinterA(char *printer, uint32_t level, void *docInfo) { return 1; }
int EndDocPrinter(char *printer) { return 1; }
int StartPagePrinter(char *printer) { return 1; }
int EndPagePrinter(char *printer) { return 1; }

int WritePrinter(char *printer, const void *bytes, uint32_t count, uint32_t *written)
{
    FILE *file = fopen(printer, "ab");
    if (!file)
        return 0;
    *written = fwrite(bytes, 1, count, file);
    fclose(file);
    return *written == count;
}

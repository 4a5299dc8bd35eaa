/* Stand-in for setupapi.dll, Windows device setup, with the calls that SetupApi makes. The USB
   printers' device interfaces are the files of $POS_DEVICES/usb; a path is the file's path. */
#include "devices.h"

typedef struct {
    uint32_t cbSize;
    unsigned char InterfaceClassGuid[16];
    uint32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct {
    int count;
    char paths[64][512];
} DeviceSet;

DeviceSet *SetupDiGetClassDevsA(const unsigned char *guid, const char *enumerator, void *parent, uint32_t flags)
{
    char names[64][256];
    DeviceSet *set = calloc(1, sizeof *set);
    set->count = list_devices("usb", names, 64);
    for (int i = 0; i < set->count; i++)
        device_path("usb", names[i], set->paths[i], sizeof set->paths[i]);
    return set;
}

/* The interface's index stands in Reserved. */
int SetupDiEnumDeviceInterfaces(DeviceSet *set, void *deviceInfo, const unsigned char *guid, uint32_t index,
                                SP_DEVICE_INTERFACE_DATA *data)
{
    if ((int)index >= set->count)
        return 0;
    memcpy(data->InterfaceClassGuid, guid, 16);
    data->Flags = 1;
    data->Reserved = index;
    return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA_A: cbSize, then the path. */
int SetupDiGetDeviceInterfaceDetailA(DeviceSet *set, SP_DEVICE_INTERFACE_DATA *data, unsigned char *detail,
                                     uint32_t size, uint32_t *required, void *deviceInfo)
{
    const char *path = set->paths[data->Reserved];
    uint32_t need = 4 + strlen(path) + 1;
    if (required)
        *required = need;
    if (!detail || size < need)
        return 0;
    strcpy((char *)detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(DeviceSet *set)
{
    free(set);
    return 1;
}

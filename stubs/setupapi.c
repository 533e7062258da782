/* Stand-in for Windows' setupapi.dll: the four SetupDi calls MelroNo makes,
 * answered from a device table named by SETUPAPI_DEVICES, one device a line:
 *   class|friendly name (<port>)|hardware ID     e.g.
 *   Ports|STMicroelectronics Virtual COM Port (/dev/ttyACM0)|USB\VID_0483&PID_5740
 * A device belongs to the enumerator its hardware ID starts with ("USB\...")
 * and is present while its port node exists. Without a readable table the call fails
 * as Windows' does, with INVALID_HANDLE_VALUE.
 * Build: gcc -shared -fPIC -o libsetupapi.so setupapi.c */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_DEVICES 64

typedef struct
{
    unsigned int cbSize;
    unsigned char classGuid[16];
    unsigned int devInst;
    void *reserved;
} SP_DEVINFO_DATA;

static char devices[MAX_DEVICES][3][256];
static int deviceCount = 0;

static int isPresent(const char *friendlyName)
{
    char port[256];
    const char *open = strrchr(friendlyName, '(');
    const char *close = strrchr(friendlyName, ')');
    if (open == NULL || close == NULL || close <= open + 1)
    {
        return 0;
    }
    snprintf(port, sizeof(port), "%.*s", (int)(close - open - 1), open + 1);
    return access(port, F_OK) == 0;
}

void *SetupDiGetClassDevs(void *classGuid, const char *enumerator, void *hwndParent, unsigned int flags)
{
    char line[800];
    const char *path = getenv("SETUPAPI_DEVICES");
    FILE *table = path != NULL ? fopen(path, "r") : NULL;
    size_t enumLength = enumerator != NULL ? strlen(enumerator) : 0;
    deviceCount = 0;
    if (table == NULL)
    {
        return (void *)-1;
    }
    while (deviceCount < MAX_DEVICES && fgets(line, sizeof(line), table) != NULL)
    {
        char *fields[3];
        line[strcspn(line, "\r\n")] = '\0';
        fields[0] = strtok(line, "|");
        fields[1] = strtok(NULL, "|");
        fields[2] = strtok(NULL, "|");
        if (fields[2] == NULL || strncasecmp(fields[2], enumerator, enumLength) != 0 || fields[2][enumLength] != '\\')
        {
            continue;
        }
        if ((flags & 0x02) && !isPresent(fields[1]))      /* DIGCF_PRESENT */
        {
            continue;
        }
        for (int i = 0; i < 3; i++)
        {
            snprintf(devices[deviceCount][i], 256, "%s", fields[i]);
        }
        deviceCount++;
    }
    fclose(table);
    return (void *)1;
}

int SetupDiEnumDeviceInfo(void *deviceInfoSet, unsigned int memberIndex, SP_DEVINFO_DATA *deviceInfoData)
{
    if ((int)memberIndex >= deviceCount)
    {
        return 0;
    }
    deviceInfoData->devInst = memberIndex;
    return 1;
}

int SetupDiGetDeviceRegistryProperty(void *deviceInfoSet, SP_DEVINFO_DATA *deviceInfoData, unsigned int property,
    unsigned int propertyRegDataType, char *propertyBuffer, unsigned int propertyBufferSize, void *requiredSize)
{
    int field = property == 0x07 ? 0 : property == 0x0C ? 1 : property == 0x01 ? 2 : -1;   /* CLASS, FRIENDLYNAME, HARDWAREID */
    if (field < 0 || (int)deviceInfoData->devInst >= deviceCount || propertyBufferSize == 0)
    {
        return 0;
    }
    snprintf(propertyBuffer, propertyBufferSize, "%s", devices[deviceInfoData->devInst][field]);
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *deviceInfoSet)
{
    deviceCount = 0;
    return 1;
}

/*
 * Stand-in for Apple's MobileDevice library (iTunesMobileDevice.dll) and CoreFoundation library
 * (CoreFoundation.dll), and for one connected iOS device. Neither library nor a device can be had
 * here, so this file holds only the functions that DeviceConnector's AppleMobileDeviceAPI
 * declares, with the same types. gcc builds it twice, under both names (see stubs.targets).
 *
 * The device is the folder named by the environment variable STUB_DEVICE_DIR; without it, or
 * when the folder does not exist, no device is connected.
 *   apps.plist             the installed apps (AMDeviceLookupApplications)
 *   <service name>/        one folder for each service the device offers; 1.plist, 2.plist, ...
 *                          in it are the replies the service sends, in order, and "sent" gets
 *                          what the library sends on its connection; a receive hands over
 *                          at most 16 KiB
 *   ecid, producttype      decimal numbers for the restorable-device calls
 *   state                  0 DFU, 1 recovery, 2 restore OS, 3 normal (the default)
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define STUB_ERROR (-1) /* any nonzero result is a failure to the library */
#define MAX_CONNECTIONS 64
#define MAX_RECEIVE 16384 /* a device's connection hands over at most one 16 KiB record a receive */

enum { STATE_DFU = 0, STATE_RECOVERY = 1, STATE_RESTORE = 2, STATE_NORMAL = 3 };

#pragma pack(push, 1)
typedef struct {
    void *dev_ptr;
    int msg; /* NotificationMessage: 1 connected, 2 disconnected */
} notification_info;
#pragma pack(pop)

typedef void (*notification_callback)(notification_info *info);
typedef void (*restore_callback)(void *device, int operation, int progress, void *user_info);

typedef struct {
    int connected;
    int session;
    int recovery;
} device;

typedef struct {
    char folder[4096];
} service;

/* The CF objects handed out: a property list or a data object, both held as the bytes. */
typedef struct {
    int length;
    unsigned char bytes[];
} cf_data;

typedef struct {
    int open;
    unsigned char *replies; /* every reply, framed with its 4-byte big-endian length */
    size_t length;
    size_t position;
    char sent[4096];
} connection;

/* Connection n is connections[n]; 0 is never handed out. */
static connection connections[MAX_CONNECTIONS + 1];

static const char *device_folder(void)
{
    const char *folder = getenv("STUB_DEVICE_DIR");
    struct stat st;
    if (folder == NULL || stat(folder, &st) != 0 || !S_ISDIR(st.st_mode))
        return NULL;
    return folder;
}

static unsigned char *read_file(const char *path, size_t *length)
{
    FILE *file = fopen(path, "rb");
    unsigned char *bytes;
    long size;
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    bytes = malloc(size > 0 ? size : 1);
    *length = fread(bytes, 1, size, file);
    fclose(file);
    return bytes;
}

static int64_t read_number(const char *name, int64_t fallback)
{
    const char *folder = device_folder();
    char path[4096];
    long long value;
    FILE *file;
    if (folder == NULL)
        return fallback;
    snprintf(path, sizeof path, "%s/%s", folder, name);
    file = fopen(path, "r");
    if (file == NULL)
        return fallback;
    if (fscanf(file, "%lld", &value) != 1)
        value = fallback;
    fclose(file);
    return value;
}

static int device_state(device *dev)
{
    return dev->recovery ? STATE_RECOVERY : (int)read_number("state", STATE_NORMAL);
}

static connection *open_connection(int handle)
{
    if (handle < 1 || handle > MAX_CONNECTIONS || !connections[handle].open)
        return NULL;
    return &connections[handle];
}

/* ---- device notification, connection and session ---- */

int AMDeviceNotificationSubscribe(notification_callback callback, unsigned int unused1,
                                  unsigned int unused2, unsigned int unused3, void **notification)
{
    static int subscription;
    *notification = &subscription;
    if (device_folder() != NULL) {
        notification_info info;
        info.dev_ptr = calloc(1, sizeof(device));
        info.msg = 1;
        callback(&info);
    }
    return 0;
}

int AMDeviceConnect(device *dev)
{
    if (dev == NULL || device_folder() == NULL)
        return STUB_ERROR;
    dev->connected = 1;
    return 0;
}

int AMDeviceDisconnect(device *dev)
{
    if (dev == NULL)
        return STUB_ERROR;
    dev->connected = 0;
    dev->session = 0;
    return 0;
}

int AMDeviceIsPaired(device *dev)
{
    return dev != NULL && dev->connected;
}

int AMDeviceValidatePairing(device *dev)
{
    return dev != NULL && dev->connected ? 0 : STUB_ERROR;
}

int AMDevicePair(device *dev)
{
    return AMDeviceValidatePairing(dev);
}

int AMDeviceStartSession(device *dev)
{
    if (dev == NULL || !dev->connected)
        return STUB_ERROR;
    dev->session = 1;
    return 0;
}

int AMDeviceStopSession(device *dev)
{
    if (dev == NULL || !dev->session)
        return STUB_ERROR;
    dev->session = 0;
    return 0;
}

int AMDeviceLookupApplications(device *dev, void *options, cf_data **apps)
{
    const char *folder = device_folder();
    char path[4096];
    unsigned char *bytes;
    size_t length;
    *apps = NULL;
    if (dev == NULL || !dev->session || folder == NULL)
        return STUB_ERROR;
    snprintf(path, sizeof path, "%s/apps.plist", folder);
    bytes = read_file(path, &length);
    if (bytes == NULL)
        return STUB_ERROR;
    *apps = malloc(sizeof(cf_data) + length);
    (*apps)->length = (int)length;
    memcpy((*apps)->bytes, bytes, length);
    free(bytes);
    return 0;
}

/* ---- services ---- */

int AMDeviceStartService(device *dev, const char *service_name, service **started, void *unused)
{
    const char *folder = device_folder();
    struct stat st;
    service *svc;
    if (dev == NULL || !dev->session || folder == NULL)
        return STUB_ERROR;
    svc = malloc(sizeof(service));
    snprintf(svc->folder, sizeof svc->folder, "%s/%s", folder, service_name);
    if (stat(svc->folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(svc);
        return STUB_ERROR;
    }
    *started = svc;
    return 0;
}

int AMDServiceConnectionCreate(service *svc, void *unused1, void *unused2)
{
    int handle;
    int number;
    connection *conn;
    FILE *sent;
    if (svc == NULL)
        return 0;
    for (handle = 1; handle <= MAX_CONNECTIONS && connections[handle].open; handle++)
        ;
    if (handle > MAX_CONNECTIONS)
        return 0;
    conn = &connections[handle];
    memset(conn, 0, sizeof *conn);
    for (number = 1;; number++) {
        char path[4096];
        size_t length;
        unsigned char *reply;
        snprintf(path, sizeof path, "%s/%d.plist", svc->folder, number);
        reply = read_file(path, &length);
        if (reply == NULL)
            break;
        conn->replies = realloc(conn->replies, conn->length + 4 + length);
        conn->replies[conn->length++] = (unsigned char)(length >> 24);
        conn->replies[conn->length++] = (unsigned char)(length >> 16);
        conn->replies[conn->length++] = (unsigned char)(length >> 8);
        conn->replies[conn->length++] = (unsigned char)length;
        memcpy(conn->replies + conn->length, reply, length);
        conn->length += length;
        free(reply);
    }
    snprintf(conn->sent, sizeof conn->sent, "%s/sent", svc->folder);
    sent = fopen(conn->sent, "wb");
    if (sent != NULL)
        fclose(sent);
    conn->open = 1;
    return handle;
}

int AMDServiceConnectionInvalidate(void *handle)
{
    connection *conn = open_connection((int)(intptr_t)handle);
    if (conn == NULL)
        return STUB_ERROR;
    free(conn->replies);
    memset(conn, 0, sizeof *conn);
    return 0;
}

int AMDServiceConnectionSend(int handle, const unsigned char *buffer, int length)
{
    connection *conn = open_connection(handle);
    FILE *sent;
    int written;
    if (conn == NULL)
        return -1;
    sent = fopen(conn->sent, "ab");
    if (sent == NULL)
        return -1;
    written = (int)fwrite(buffer, 1, length, sent);
    fclose(sent);
    return written;
}

int AMDServiceConnectionReceive(int handle, unsigned char *buffer, int length)
{
    connection *conn = open_connection(handle);
    size_t count;
    if (conn == NULL)
        return -1;
    count = conn->length - conn->position;
    if (count > (size_t)length)
        count = length;
    if (count > MAX_RECEIVE)
        count = MAX_RECEIVE;
    memcpy(buffer, conn->replies + conn->position, count);
    conn->position += count;
    return (int)count;
}

/* ---- restorable device: the device handle is also its restorable-device handle ---- */

int AMDeviceEnterRecovery(device *dev)
{
    if (dev == NULL || device_folder() == NULL)
        return STUB_ERROR;
    dev->recovery = 1;
    return 0;
}

int64_t AMRestorableDeviceGetECID(device *dev)
{
    return dev == NULL ? 0 : read_number("ecid", 0);
}

int64_t AMRestorableDeviceGetProductType(device *dev)
{
    return dev == NULL ? 0 : read_number("producttype", 0);
}

int AMRestorableDeviceGetState(device *dev)
{
    return dev == NULL ? 0 : device_state(dev);
}

/* The library declares these two as returning int: the handle is a nonzero number. */
int AMRestorableDeviceCopyDFUModeDevice(device *dev)
{
    return dev != NULL && device_state(dev) == STATE_DFU;
}

void *AMRestorableDeviceCopyRecoveryModeDevice(device *dev)
{
    return dev != NULL && device_state(dev) == STATE_RECOVERY ? dev : NULL;
}

int AMRestorableDeviceCopyRestoreModeDevice(device *dev)
{
    return dev != NULL && device_state(dev) == STATE_RESTORE;
}

int AMDFUModeDeviceGetTypeID(void)
{
    return 0x101;
}

int AMRecoveryModeDeviceGetTypeID(void)
{
    return 0x102;
}

int AMRestoreModeDeviceGetTypeID(void)
{
    return 0x103;
}

int AMRestorePerformRecoveryModeRestore(device *dev, void *options, restore_callback callback,
                                        void *user_info)
{
    int progress;
    if (dev == NULL || device_state(dev) != STATE_RECOVERY)
        return STUB_ERROR;
    for (progress = 0; progress <= 100; progress += 25) {
        if (callback != NULL)
            callback(dev, 0, progress, user_info);
    }
    return 0;
}

/* ---- CoreFoundation ---- */

void CFRelease(int cf)
{
    /* The library hands in a connection number here; nothing is released. */
}

cf_data *CFPropertyListCreateXMLData(void *allocator, cf_data *property_list)
{
    cf_data *data;
    if (property_list == NULL)
        return NULL;
    data = malloc(sizeof(cf_data) + property_list->length);
    data->length = property_list->length;
    memcpy(data->bytes, property_list->bytes, property_list->length);
    return data;
}

int CFDataGetLength(cf_data *data)
{
    return data == NULL ? 0 : data->length;
}

const unsigned char *CFDataGetBytePtr(cf_data *data)
{
    return data == NULL ? NULL : data->bytes;
}

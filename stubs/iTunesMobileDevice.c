/* Stand-in for Apple's native device library and the CoreFoundation strings it uses, built into
   one shared library that takes both DllImport names (libiTunesMobileDevice.so, libCoreFoundation.so).
   It holds only the functions that src/MobileOS/iOS calls, working on folders: the folder named by
   the environment variable IOS_DEVICES holds one folder per connected iPhone, whose name is the
   device's identifier and its name. An app's container (house arrest) is the folder named by the
   bundle identifier inside the device's folder, and AFC paths lie under it. */
#include <dirent.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_DEVICES 64
#define ERROR 1

typedef struct { char *id; int present, seen; } am_device;

#pragma pack(push, 1)
typedef struct { am_device *dev; unsigned int msg; } am_device_notification_callback_info;
#pragma pack(pop)

typedef void (*am_device_notification_callback)(am_device_notification_callback_info *info);

static am_device devices[MAX_DEVICES];
static int device_count;
static am_device_notification_callback notify;

/* CoreFoundation strings are plain C strings here. */
char *__CFStringMakeConstantString(const char *text) { return strdup(text); }

unsigned char CFStringGetCString(const char *string, char *buffer, long size, unsigned int encoding)
{
    if ((long)strlen(string) >= size)
        return 0;
    strcpy(buffer, string);
    return 1;
}

static char *device_path(am_device *dev, const char *rest)
{
    const char *root = getenv("IOS_DEVICES");
    char *path = malloc(strlen(root ? root : "") + strlen(dev->id) + strlen(rest) + 3);
    sprintf(path, "%s/%s/%s", root ? root : "", dev->id, rest);
    return path;
}

static void *call_back(void *info)
{
    notify(info);
    return NULL;
}

/* Once a second, compares the device folders with the last pass and calls back, each time on a
   thread that then ends: Mono waits at exit for a thread that has entered it and still runs. */
static void *watch(void *unused)
{
    for (;;)
    {
        sleep(1);
        const char *root = getenv("IOS_DEVICES");
        DIR *dir = root ? opendir(root) : NULL;
        struct dirent *entry;
        for (int i = 0; i < device_count; i++)
            devices[i].seen = 0;
        while (dir && (entry = readdir(dir)))
        {
            int i = 0;
            if (entry->d_name[0] == '.' || entry->d_type != DT_DIR)
                continue;
            while (i < device_count && strcmp(devices[i].id, entry->d_name) != 0)
                i++;
            if (i == device_count && device_count < MAX_DEVICES)
                devices[device_count++].id = strdup(entry->d_name);
            devices[i].seen = 1;
        }
        if (dir)
            closedir(dir);
        for (int i = 0; i < device_count; i++)
            if (devices[i].seen != devices[i].present)
            {
                am_device_notification_callback_info info = { &devices[i], devices[i].seen ? 1 : 2 };
                devices[i].present = devices[i].seen;
                pthread_t thread;
                if (pthread_create(&thread, NULL, call_back, &info) == 0)
                    pthread_join(thread, NULL);
            }
    }
    return NULL;
}

int AMDeviceNotificationSubscribe(am_device_notification_callback callback, unsigned int unused1,
                                  unsigned int unused2, void *cookie, void **notification)
{
    pthread_t thread;
    notify = callback;
    *notification = &notify;
    return pthread_create(&thread, NULL, watch, NULL) == 0 ? 0 : ERROR;
}

int AMDeviceConnect(am_device *dev) { return dev->present ? 0 : ERROR; }

int AMDeviceStartSession(am_device *dev) { return dev->present ? 0 : ERROR; }

char *AMDeviceCopyDeviceIdentifier(am_device *dev) { return strdup(dev->id); }

char *AMDeviceCopyValue(am_device *dev, const char *domain, const char *key)
{
    return strcmp(key, "DeviceName") == 0 ? strdup(dev->id) : NULL;
}

int AMDeviceStartHouseArrestService(am_device *dev, const char *bundle_id, void *options, char **service, void *unknown)
{
    if (!dev->present)
        return ERROR;
    *service = device_path(dev, bundle_id);
    return 0;
}

/* The AFC connection is the container's path. */
int AFCConnectionOpen(char *service, unsigned int io_timeout, char **connection)
{
    *connection = service;
    return 0;
}

static char *afc_path(const char *connection, const char *path)
{
    char *full = malloc(strlen(connection) + strlen(path) + 2);
    sprintf(full, "%s/%s", connection, path);
    return full;
}

/* Makes the missing parents too. */
int AFCDirectoryCreate(const char *connection, const char *path)
{
    char *full = afc_path(connection, path);
    struct stat info;
    for (char *slash = strchr(full + 1, '/'); ; slash = strchr(slash + 1, '/'))
    {
        if (slash)
            *slash = 0;
        mkdir(full, 0755);
        if (!slash)
            break;
        *slash = '/';
    }
    int result = stat(full, &info) == 0 && S_ISDIR(info.st_mode) ? 0 : ERROR;
    free(full);
    return result;
}

int AFCDirectoryOpen(const char *connection, const char *path, DIR **directory)
{
    char *full = afc_path(connection, path);
    *directory = opendir(full);
    free(full);
    return *directory ? 0 : ERROR;
}

int AFCDirectoryClose(const char *connection, DIR *directory) { return closedir(directory) == 0 ? 0 : ERROR; }

/* Only writing a new file (mode 3) is called. */
int AFCFileRefOpen(const char *connection, const char *path, unsigned long long mode, long long *file)
{
    char *full = afc_path(connection, path);
    FILE *stream = fopen(full, "wb");
    free(full);
    *file = (long long)(size_t)stream;
    return stream ? 0 : ERROR;
}

int AFCFileRefWrite(const char *connection, long long file, const void *data, unsigned int length)
{
    return fwrite(data, 1, length, (FILE *)(size_t)file) == length ? 0 : ERROR;
}

int AFCFileRefClose(const char *connection, long long file) { return fclose((FILE *)(size_t)file) == 0 ? 0 : ERROR; }

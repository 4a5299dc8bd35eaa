/* The devices of the native stand-ins: files in the folders of $POS_DEVICES. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The path of the file name in the folder kind, or of the folder when name is NULL. */
static void device_path(const char *kind, const char *name, char *path, size_t size)
{
    snprintf(path, size, "%s/%s%s%s", getenv("POS_DEVICES"), kind, name ? "/" : "", name ? name : "");
}

/* The names of the files in the folder kind, sorted, at most max. */
static int list_devices(const char *kind, char names[][256], int max)
{
    char dir[512];
    struct dirent **entries;
    int count = 0, n;
    device_path(kind, NULL, dir, sizeof dir);
    n = scandir(dir, &entries, NULL, alphasort);
    for (int i = 0; i < n; i++) {
        if (entries[i]->d_name[0] != '.' && count < max)
            snprintf(names[count++], 256, "%s", entries[i]->d_name);
        free(entries[i]);
    }
    if (n >= 0)
        free(entries);
    return count;
}

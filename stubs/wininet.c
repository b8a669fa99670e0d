/* Stand-in for Windows' wininet.dll, built by stubs/start into libwininet.so: Internet Explorer's cookie store.
   Each host's cookies stand in a file of their own, $TMPDIR/wininet/HOST (or /tmp/wininet/HOST), a name=value a line. */
#define _GNU_SOURCE
#include <stdio.h>
#include <string.h>
#include <stdlib.h>
#include <time.h>
#include <sys/stat.h>

static void store(const char *url, char *file, size_t size)
{
    const char *host = strstr(url, "://") ? strstr(url, "://") + 3 : url;
    const char *tmp = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
    snprintf(file, size, "%s/wininet", tmp);
    mkdir(file, 0700);
    snprintf(file, size, "%s/wininet/%.*s", tmp, (int)strcspn(host, ":/"), host);
}

/* Sets "name=value[; expires=...]" for url's host; a cookie whose expiry has passed is removed. */
int InternetSetCookie(const char *url, const char *name, const char *data)
{
    char file[4096], cookie[4096], old[65536] = "", *line;
    const char *expires = strcasestr(data, "expires=");
    struct tm tm = {0};
    FILE *f;
    store(url, file, sizeof file);
    snprintf(cookie, sizeof cookie, "%s%s%.*s", name ? name : "", name ? "=" : "", (int)strcspn(data, ";"), data);
    size_t key = strcspn(cookie, "=") + 1;
    if ((f = fopen(file, "r")))
    {
        old[fread(old, 1, sizeof old - 1, f)] = 0;
        fclose(f);
    }
    if (!(f = fopen(file, "w")))
        return 0;
    for (line = strtok(old, "\n"); line; line = strtok(NULL, "\n"))
        if (strncmp(line, cookie, key))
            fprintf(f, "%s\n", line);
    if (!expires || !strptime(expires + 8, "%a, %d %b %Y %H:%M:%S", &tm) || timegm(&tm) > time(NULL))
        fprintf(f, "%s\n", cookie);
    return fclose(f) == 0;
}

/* Writes url's host's cookies as "a=1; b=2" into data; false when there are none or size is too small. */
int InternetGetCookie(const char *url, const char *name, char *data, unsigned int *size)
{
    char file[4096], line[4096], all[65536] = "";
    FILE *f;
    store(url, file, sizeof file);
    if (!(f = fopen(file, "r")))
        return 0;
    while (fgets(line, sizeof line, f) && strlen(all) + strlen(line) + 2 < sizeof all)
    {
        line[strcspn(line, "\n")] = 0;
        strcat(strcat(all, *all ? "; " : ""), line);
    }
    fclose(f);
    size_t length = strlen(all);
    if (!length || !data || length + 1 > *size)
    {
        *size = length + 1;
        return 0;
    }
    memcpy(data, all, length + 1);
    *size = length;
    return 1;
}

/*
 * Stand-in for the Windows Mobile device's own libraries, coredll.dll and toolhelp.dll, so that
 * FootballMonitor runs under Mono on Linux. It is not the device: it holds only the calls the
 * program makes (dllmap in FootballMonitor.exe.config points their names here), answered from
 * this machine: the X display's pointer, Mono programs started and ended, and /proc's processes.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <ctype.h>
#include <fcntl.h>
#include <dirent.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

typedef struct { int x, y; } POINT;

/* The pointer's position on the X display, in the device's units of a quarter pixel. */
int GetMouseMovePoints(POINT *buf, unsigned int n, unsigned int *got)
{
    static Display *display;
    Window root, child;
    int rootx, rooty, winx, winy;
    unsigned int mask;

    if (display == NULL)
        display = XOpenDisplay(NULL);
    if (display == NULL || n < 1)
        return 0;
    if (!XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rootx, &rooty, &winx, &winy, &mask))
        return 0;
    buf[0].x = rootx * 4;
    buf[0].y = rooty * 4;
    *got = 1;
    return 1;
}

/* Starts the program under Mono, detached; its file name is matched without regard to case. */
int CreateProcess(const char *image, const char *cmdline, void *pattr, void *tattr, int inherit, int flags,
                  void *env, void *dir, void *startinfo, void *procinfo)
{
    char path[4096], found[4096];
    char *slash, *p;
    DIR *d;
    struct dirent *entry;
    pid_t pid;
    int started[2];

    snprintf(path, sizeof path, "%s", image);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    slash = strrchr(path, '/');
    if (slash == NULL)
        return 0;
    *slash = 0;
    d = opendir(path[0] ? path : "/");
    if (d == NULL)
        return 0;
    found[0] = 0;
    while ((entry = readdir(d)) != NULL)
        if (strcasecmp(entry->d_name, slash + 1) == 0)
            snprintf(found, sizeof found, "%s/%s", path, entry->d_name);
    closedir(d);
    if (found[0] == 0)
        return 0;

    /* the pipe closes when the program has started (or failed to) */
    if (pipe2(started, O_CLOEXEC) != 0)
        return 0;
    pid = fork();
    if (pid == 0)
    {
        setsid();
        if (fork() == 0)
        {
            for (int fd = 3; fd < 1024; fd++)
                if (fd != started[1])
                    close(fd);
            execlp("mono", "mono", found, (char *)NULL);
        }
        _exit(0);
    }
    close(started[1]);
    if (pid > 0)
    {
        waitpid(pid, NULL, 0);
        read(started[0], found, 1);
    }
    close(started[0]);
    return pid > 0;
}

int CloseHandle(void *handle)
{
    return 1;
}

/* A snapshot of the running processes, each named by its executable, or a Mono program's .exe. */
typedef struct { int count, next; int pids[4096]; char names[4096][128]; } SNAPSHOT;
static SNAPSHOT *snapshots[16];

/* Reads /proc/<pid>/<what> into buf, ending in a NUL; returns its length, 0 when unreadable. */
static size_t ProcFile(int pid, const char *what, char *buf, size_t size)
{
    char file[64];
    FILE *f;
    size_t len;

    snprintf(file, sizeof file, "/proc/%d/%s", pid, what);
    f = fopen(file, "r");
    if (f == NULL)
        return 0;
    len = fread(buf, 1, size - 1, f);
    fclose(f);
    buf[len] = 0;
    return len;
}

static int ProcessName(int pid, char *name)
{
    char buf[4096], *arg, *base;
    size_t len;

    if (ProcFile(pid, "stat", buf, sizeof buf) == 0)
        return 0;
    /* a zombie has ended */
    arg = strrchr(buf, ')');
    if (arg == NULL || arg[1] == 0 || arg[2] == 'Z')
        return 0;

    len = ProcFile(pid, "cmdline", buf, sizeof buf);
    if (len == 0)
        return 0;

    base = strrchr(buf, '/') ? strrchr(buf, '/') + 1 : buf;
    snprintf(name, 128, "%s", base);
    if (strncmp(base, "mono", 4) == 0)
    {
        for (arg = buf + strlen(buf) + 1; arg < buf + len; arg += strlen(arg) + 1)
        {
            size_t n = strlen(arg);
            if (n > 4 && strcasecmp(arg + n - 4, ".exe") == 0)
            {
                snprintf(name, 128, "%s", strrchr(arg, '/') ? strrchr(arg, '/') + 1 : arg);
                break;
            }
        }
    }
    return 1;
}

void *CreateToolhelp32Snapshot(unsigned int flags, unsigned int processid)
{
    DIR *d;
    struct dirent *entry;
    SNAPSHOT *snap;
    int i;

    for (i = 0; i < 16 && snapshots[i] != NULL; i++)
        ;
    if (i == 16 || (d = opendir("/proc")) == NULL)
        return (void *)(intptr_t)-1;
    snap = calloc(1, sizeof *snap);
    while ((entry = readdir(d)) != NULL && snap->count < 4096)
    {
        if (!isdigit((unsigned char)entry->d_name[0]))
            continue;
        snap->pids[snap->count] = atoi(entry->d_name);
        if (ProcessName(snap->pids[snap->count], snap->names[snap->count]))
            snap->count++;
    }
    closedir(d);
    snapshots[i] = snap;
    return (void *)(intptr_t)(i + 1);
}

/* Writes the next entry as the caller reads it: the id at byte 8, the name in UTF-16 from byte 36. */
int Process32Next(void *handle, unsigned char *entry)
{
    SNAPSHOT *snap = snapshots[(intptr_t)handle - 1];
    unsigned int pid;
    const char *name;
    int i;

    if (snap->next >= snap->count)
        return 0;
    pid = (unsigned int)snap->pids[snap->next];
    memcpy(entry + 8, &pid, 4);
    name = snap->names[snap->next];
    for (i = 0; name[i] != 0; i++)
    {
        entry[36 + 2 * i] = (unsigned char)name[i];
        entry[37 + 2 * i] = 0;
    }
    entry[36 + 2 * i] = 0;
    entry[37 + 2 * i] = 0;
    snap->next++;
    return 1;
}

int Process32First(void *handle, unsigned char *entry)
{
    snapshots[(intptr_t)handle - 1]->next = 0;
    return Process32Next(handle, entry);
}

int CloseToolhelp32Snapshot(void *handle)
{
    free(snapshots[(intptr_t)handle - 1]);
    snapshots[(intptr_t)handle - 1] = NULL;
    return 1;
}

void *OpenProcess(int flags, int inherit, int pid)
{
    return (void *)(intptr_t)pid;
}

/* Ends the process and waits, up to five seconds, until it is gone from the process list. */
int TerminateProcess(void *handle, unsigned int exitcode)
{
    int pid = (int)(intptr_t)handle;
    char name[128];
    struct timespec tick = { 0, 50000000 };

    if (kill(pid, SIGKILL) != 0)
        return 0;
    for (int i = 0; i < 100; i++)
    {
        waitpid(pid, NULL, WNOHANG);
        if (!ProcessName(pid, name))
            break;
        nanosleep(&tick, NULL);
    }
    return 1;
}

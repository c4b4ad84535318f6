/*
 * Stand-in for the native file-dialog library "nfd", which nothing here serves. It exports the
 * NFD_* entry points that NativeFileDialogs.AutoGen/src/nfd.cs imports and shows each dialog
 * by running zenity (Debian package zenity), reading the chosen paths from its output. nfd.targets
 * builds it with gcc into libnfd.so beside each program that loads it.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

typedef enum { NFD_ERROR, NFD_OKAY, NFD_CANCEL } nfdresult_t;

typedef struct { const char *name; const char *spec; } nfdu8filteritem_t;

typedef struct { size_t type; void *handle; } nfdwindowhandle_t;

enum { WINDOW_HANDLE_TYPE_X11 = 3 };

typedef struct {
    const nfdu8filteritem_t *filterList;
    unsigned filterCount;
    const char *defaultPath;
    nfdwindowhandle_t parentWindow;
} nfdopendialogu8args_t;

typedef struct {
    const nfdu8filteritem_t *filterList;
    unsigned filterCount;
    const char *defaultPath;
    const char *defaultName;
    nfdwindowhandle_t parentWindow;
} nfdsavedialogu8args_t;

typedef struct {
    const char *defaultPath;
    nfdwindowhandle_t parentWindow;
} nfdpickfolderu8args_t;

/* The enumerator's one pointer walks the set's null-terminated path array. */
typedef struct { char **next; } nfdpathsetenum_t;

/* A path set owns zenity's output; its paths point into that text. */
typedef struct {
    char *text;
    unsigned count;
    char *paths[];
} pathset_t;

enum dialog_kind { OPEN, SAVE, FOLDER };

static char error_text[512];
static const char *error;

static nfdresult_t fail(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vsnprintf(error_text, sizeof error_text, format, args);
    va_end(args);
    error = error_text;
    return NFD_ERROR;
}

static char *format(const char *pattern, ...)
{
    va_list args;
    va_start(args, pattern);
    char *text;
    if (vasprintf(&text, pattern, args) < 0)
        text = NULL;
    va_end(args);
    return text;
}

/* "Images" and "png,jpg" become the zenity filter "Images | *.png *.jpg". */
static char *filter_arg(const nfdu8filteritem_t *filter)
{
    const char *name = filter->name ? filter->name : "";
    const char *item = filter->spec ? filter->spec : "";
    char *arg = malloc(strlen("--file-filter= |") + strlen(name) + 3 * strlen(item) + 4);
    char *end = arg + sprintf(arg, "--file-filter=%s |", name);
    while (*item) {
        size_t length = strcspn(item, ",");
        end += sprintf(end, " *.%.*s", (int) length, item);
        item += length + (item[length] == ',');
    }
    return arg;
}

/* Runs zenity with argv; on Okay, *out holds its output without the final newline. */
static nfdresult_t run_zenity(char **argv, char **out)
{
    int pipe_fds[2];
    if (pipe2(pipe_fds, O_CLOEXEC) != 0)
        return fail("cannot create a pipe for zenity: %s", strerror(errno));
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_adddup2(&actions, pipe_fds[1], STDOUT_FILENO);
    pid_t pid;
    int spawn_error = posix_spawnp(&pid, "zenity", &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    close(pipe_fds[1]);
    if (spawn_error != 0) {
        close(pipe_fds[0]);
        return fail("zenity could not be run: %s", strerror(spawn_error));
    }

    size_t length = 0, capacity = 4096;
    char *text = malloc(capacity);
    for (;;) {
        ssize_t n = read(pipe_fds[0], text + length, capacity - length - 1);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            break;
        length += (size_t) n;
        if (capacity - length < 2)
            text = realloc(text, capacity *= 2);
    }
    close(pipe_fds[0]);
    text[length] = '\0';

    int status;
    while (waitpid(pid, &status, 0) < 0 && errno == EINTR)
        ;
    if (WIFEXITED(status) && WEXITSTATUS(status) == 1) {
        free(text);
        return NFD_CANCEL;
    }
    if (!WIFEXITED(status) || WEXITSTATUS(status) != 0) {
        free(text);
        return fail("zenity failed with exit code %d", WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status));
    }
    if (length > 0 && text[length - 1] == '\n')
        text[--length] = '\0';
    if (length == 0) {
        free(text);
        return fail("zenity returned no path");
    }
    *out = text;
    return NFD_OKAY;
}

static nfdresult_t show(enum dialog_kind kind, int multiple, const nfdu8filteritem_t *filters,
                        unsigned filterCount, const char *defaultPath, const char *defaultName,
                        const nfdwindowhandle_t *parent, char **out)
{
    char **argv = calloc(filterCount + 10, sizeof *argv);
    int argc = 0;
    argv[argc++] = "zenity";
    argv[argc++] = "--file-selection";
    if (kind == SAVE) {
        argv[argc++] = "--save";
        argv[argc++] = "--confirm-overwrite";
    }
    if (kind == FOLDER)
        argv[argc++] = "--directory";
    if (multiple) {
        argv[argc++] = "--multiple";
        argv[argc++] = "--separator=\n";
    }
    int first_allocated = argc;
    if (defaultPath && *defaultPath) {
        const char *slash = defaultPath[strlen(defaultPath) - 1] == '/' ? "" : "/";
        argv[argc++] = format("--filename=%s%s%s", defaultPath, slash, defaultName ? defaultName : "");
    } else if (defaultName && *defaultName) {
        argv[argc++] = format("--filename=%s", defaultName);
    }
    if (parent && parent->type == WINDOW_HANDLE_TYPE_X11 && parent->handle)
        argv[argc++] = format("--attach=%lu", (unsigned long) parent->handle);
    for (unsigned i = 0; filters && i < filterCount; i++)
        argv[argc++] = filter_arg(&filters[i]);

    nfdresult_t result = run_zenity(argv, out);
    for (int i = first_allocated; i < argc; i++)
        free(argv[i]);
    free(argv);
    return result;
}

/* Shows a multiple-selection dialog and splits zenity's newline-separated output into a path set. */
static nfdresult_t show_set(enum dialog_kind kind, const nfdu8filteritem_t *filters, unsigned filterCount,
                            const char *defaultPath, const nfdwindowhandle_t *parent, void **outPaths)
{
    char *text;
    nfdresult_t result = show(kind, 1, filters, filterCount, defaultPath, NULL, parent, &text);
    if (result != NFD_OKAY)
        return result;
    unsigned count = 1;
    for (const char *c = text; *c; c++)
        count += *c == '\n';
    pathset_t *set = malloc(sizeof *set + (count + 1) * sizeof(char *));
    set->text = text;
    set->count = 0;
    char *rest;
    for (char *path = strtok_r(text, "\n", &rest); path; path = strtok_r(NULL, "\n", &rest))
        set->paths[set->count++] = path;
    set->paths[set->count] = NULL;
    *outPaths = set;
    return NFD_OKAY;
}

static const nfdopendialogu8args_t no_open_args;
static const nfdsavedialogu8args_t no_save_args;
static const nfdpickfolderu8args_t no_folder_args;

/* zenity needs a display; without one it would exit as if cancelled. */
nfdresult_t NFD_Init(void)
{
    error = NULL;
    if (!getenv("DISPLAY") && !getenv("WAYLAND_DISPLAY"))
        return fail("no display to show the dialogs on: neither DISPLAY nor WAYLAND_DISPLAY is set");
    return NFD_OKAY;
}

void NFD_Quit(void)
{
}

void NFD_FreePathU8(char *filePath)
{
    free(filePath);
}

nfdresult_t NFD_OpenDialogU8(char **outPath, const nfdu8filteritem_t *filterList, unsigned filterCount,
                             const char *defaultPath)
{
    return show(OPEN, 0, filterList, filterCount, defaultPath, NULL, NULL, outPath);
}

nfdresult_t NFD_OpenDialogU8_With(char **outPath, const nfdopendialogu8args_t *args)
{
    if (!args)
        args = &no_open_args;
    return show(OPEN, 0, args->filterList, args->filterCount, args->defaultPath, NULL, &args->parentWindow, outPath);
}

nfdresult_t NFD_OpenDialogMultipleU8(void **outPaths, const nfdu8filteritem_t *filterList, unsigned filterCount,
                                     const char *defaultPath)
{
    return show_set(OPEN, filterList, filterCount, defaultPath, NULL, outPaths);
}

nfdresult_t NFD_OpenDialogMultipleU8_With(void **outPaths, const nfdopendialogu8args_t *args)
{
    if (!args)
        args = &no_open_args;
    return show_set(OPEN, args->filterList, args->filterCount, args->defaultPath, &args->parentWindow, outPaths);
}

nfdresult_t NFD_SaveDialogU8(char **outPath, const nfdu8filteritem_t *filterList, unsigned filterCount,
                             const char *defaultPath, const char *defaultName)
{
    return show(SAVE, 0, filterList, filterCount, defaultPath, defaultName, NULL, outPath);
}

nfdresult_t NFD_SaveDialogU8_With(char **outPath, const nfdsavedialogu8args_t *args)
{
    if (!args)
        args = &no_save_args;
    return show(SAVE, 0, args->filterList, args->filterCount, args->defaultPath, args->defaultName,
                &args->parentWindow, outPath);
}

nfdresult_t NFD_PickFolderU8(char **outPath, const char *defaultPath)
{
    return show(FOLDER, 0, NULL, 0, defaultPath, NULL, NULL, outPath);
}

nfdresult_t NFD_PickFolderU8_With(char **outPath, const nfdpickfolderu8args_t *args)
{
    if (!args)
        args = &no_folder_args;
    return show(FOLDER, 0, NULL, 0, args->defaultPath, NULL, &args->parentWindow, outPath);
}

nfdresult_t NFD_PickFolderMultipleU8(void **outPaths, const char *defaultPath)
{
    return show_set(FOLDER, NULL, 0, defaultPath, NULL, outPaths);
}

nfdresult_t NFD_PickFolderMultipleU8_With(void **outPaths, const nfdpickfolderu8args_t *args)
{
    if (!args)
        args = &no_folder_args;
    return show_set(FOLDER, NULL, 0, args->defaultPath, &args->parentWindow, outPaths);
}

const char *NFD_GetError(void)
{
    return error;
}

void NFD_ClearError(void)
{
    error = NULL;
}

nfdresult_t NFD_PathSet_GetCount(const pathset_t *pathSet, unsigned *count)
{
    *count = pathSet->count;
    return NFD_OKAY;
}

nfdresult_t NFD_PathSet_GetPathU8(const pathset_t *pathSet, unsigned index, char **outPath)
{
    if (index >= pathSet->count)
        return fail("path index %u is out of range: the set holds %u paths", index, pathSet->count);
    *outPath = pathSet->paths[index];
    return NFD_OKAY;
}

/* Paths belong to their set until NFD_PathSet_Free, so freeing one alone releases nothing. */
void NFD_PathSet_FreePathU8(const char *filePath)
{
    (void) filePath;
}

nfdresult_t NFD_PathSet_GetEnum(pathset_t *pathSet, nfdpathsetenum_t *outEnumerator)
{
    outEnumerator->next = pathSet->paths;
    return NFD_OKAY;
}

void NFD_PathSet_FreeEnum(nfdpathsetenum_t *enumerator)
{
    enumerator->next = NULL;
}

/* Gives the paths in order, then Okay with a null path once the set is exhausted. */
nfdresult_t NFD_PathSet_EnumNextU8(nfdpathsetenum_t *enumerator, char **outPath)
{
    *outPath = *enumerator->next;
    if (*outPath)
        enumerator->next++;
    return NFD_OKAY;
}

void NFD_PathSet_Free(pathset_t *pathSet)
{
    if (!pathSet)
        return;
    free(pathSet->text);
    free(pathSet);
}

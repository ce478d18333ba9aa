/*
 * Stand-in for SHGetFolderPathW of the Windows shell32.dll (these machines have no Windows), as
 * Zalvazo/SDFolders/Folders.cs calls it; Mono loads it for "shell32.dll" through the <dllmap> in
 * Zalvazo.dll.config. It returns this machine's folders for the CSIDL values Folders uses, reading
 * the environment at each call, and creates the folder when it is missing (Windows folders always
 * exist). Under Mono the LPTStr StringBuilder arrives as a UTF-8 buffer; at most MAX_PATH bytes
 * are written, as Windows writes at most MAX_PATH characters.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <sys/stat.h>

#define S_OK         ((int32_t)0x00000000)
#define E_FAIL       ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)
#define MAX_PATH 260

/* An XDG variable counts when it holds an absolute path; otherwise $HOME/fallback is used. */
static int user_folder(char *out, const char *variable, const char *fallback)
{
    const char *value = getenv(variable), *home = getenv("HOME");
    if (value != NULL && value[0] == '/')
        return snprintf(out, MAX_PATH, "%s", value) < MAX_PATH;
    if (home == NULL || home[0] != '/') return 0;
    return snprintf(out, MAX_PATH, "%s/%s", home, fallback) < MAX_PATH;
}

/* mkdir -p */
static int make_folder(char *path)
{
    struct stat st;
    for (char *slash = strchr(path + 1, '/'); ; slash = strchr(slash + 1, '/')) {
        if (slash != NULL) *slash = '\0';
        int made = mkdir(path, 0755) == 0 || errno == EEXIST;
        if (slash != NULL) *slash = '/';
        if (!made) return 0;
        if (slash == NULL || slash[1] == '\0') break;
    }
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int32_t SHGetFolderPathW(void *hwndOwner, int32_t nFolder, void *hToken, uint32_t dwFlags, char *pszPath)
{
    char path[MAX_PATH];
    int ok;
    (void)hwndOwner; (void)hToken; (void)dwFlags;
    switch (nFolder) {
    case 26: ok = user_folder(path, "XDG_CONFIG_HOME", ".config"); break;       /* CSIDL_APPDATA */
    case 28: ok = user_folder(path, "XDG_DATA_HOME", ".local/share"); break;    /* CSIDL_LOCAL_APPDATA */
    case 35: ok = snprintf(path, MAX_PATH, "/usr/local/share") > 0; break;      /* CSIDL_COMMON_APPDATA */
    case 38: ok = snprintf(path, MAX_PATH, "/usr/local/lib") > 0; break;        /* CSIDL_PROGRAM_FILES */
    case 46: ok = user_folder(path, "XDG_DOCUMENTS_DIR", "Documents"); break;  /* CSIDL_COMMON_DOCUMENTS */
    default: return E_INVALIDARG;
    }
    if (!ok || !make_folder(path)) return E_FAIL;
    memcpy(pszPath, path, strlen(path) + 1);
    return S_OK;
}

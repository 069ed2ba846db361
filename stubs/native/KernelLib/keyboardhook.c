/* Stand-in for KernelLib.dll (Windows CE): RegisterKeyboardHook and UnregisterKeyboardHook, which the
 * HotKey class calls so that its window gets WM_HOTKEY when the hooked key goes down or up. The key
 * presses themselves come from the keyboard driver in the coredll.dll stand-in (keybd_event), which
 * keeps the hooks; this library hands them over to it. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static int hook(intptr_t hwnd, int32_t id, uint32_t vk, int add)
{
    static int (*keyboard_hook)(intptr_t, int32_t, uint32_t, int);
    Dl_info info;
    char path[1024];
    const char *slash;
    void *lib;

    if (!keyboard_hook && dladdr((void *)hook, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/'))) {
        snprintf(path, sizeof path, "%.*s/libcoredll.so", (int)(slash - info.dli_fname), info.dli_fname);
        if ((lib = dlopen(path, RTLD_NOW)))
            keyboard_hook = (int (*)(intptr_t, int32_t, uint32_t, int))dlsym(lib, "StandInKeyboardHook");
    }
    return keyboard_hook ? keyboard_hook(hwnd, id, vk, add) : 0;
}

int RegisterKeyboardHook(intptr_t hwnd, int32_t id, uint32_t vk)
{
    return hwnd != 0 && hook(hwnd, id, vk, 1);
}

int UnregisterKeyboardHook(intptr_t hwnd, int32_t id)
{
    return hook(hwnd, id, 0, 0);
}

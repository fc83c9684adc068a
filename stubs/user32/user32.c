/*
 * Stand-in for Windows' user32.dll under Mono, built as libuser32.so beside the exe (see the
 * main project's BuildUser32StandIn target). Only the four calls FenreNia.Utils.WinAPI makes.
 * There are no other windows here: a message id is derived from its name, as user32 gives every
 * process the same id for the same name, and nothing is delivered or shown.
 */
#include <stdint.h>

int RegisterWindowMessageW(const uint16_t *name)
{
    uint32_t hash = 2166136261u;
    for (; name && *name; name++) {
        hash = (hash ^ *name) * 16777619u;
    }
    /* user32 hands out registered message ids in 0xC000..0xFFFF. */
    return 0xC000 + (int)(hash % 0x4000);
}

int PostMessageW(void *window, int message, void *wParam, void *lParam)
{
    return 0;
}

int ShowWindow(void *window, int command)
{
    return 0;
}

int SetForegroundWindow(void *window)
{
    return 0;
}

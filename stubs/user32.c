/*
 * Stand-in for the two Windows system menu calls of user32.dll that MainForm makes.
 * There is no system menu here: the window's handle stands for its menu, and an insert
 * succeeds whenever it is given a menu.
 */
#include <stdint.h>

void *GetSystemMenu(void *hWnd, int32_t bRevert)
{
    return hWnd;
}

int32_t InsertMenuW(void *hMenu, int32_t wPosition, int32_t wFlags, int32_t wIDNewItem, const void *lpNewItem)
{
    return hMenu != 0;
}

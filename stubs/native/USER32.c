/* Stand-in for USER32.dll's SendMessage, which ObjectInfo uses only to set paragraph spacing in a
   RichTextBox; Mono draws the box itself, so the message is answered with 0. */
#include <stdint.h>

intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

/* Shared between the coredll.dll stand-in files of the handheld's kernel (hardware.c, sync.c,
 * window.c): UTF-16 helpers, the device settings file and the request log. */
#ifndef HARDWARE_H
#define HARDWARE_H
#include <stdint.h>
#include <stddef.h>

typedef uint16_t WCHAR;

#pragma GCC visibility push(hidden)
size_t hw_wcslen(const WCHAR *s);
int hw_wcseq(const WCHAR *a, const WCHAR *b);
void hw_wcscopy(WCHAR *dst, size_t dst_chars, const WCHAR *src);
void hw_ascii_to_w(WCHAR *dst, size_t dst_chars, const char *src);

/* Value of KEY in the device settings file (see hardware.c), or NULL when absent. */
int hw_setting(const char *key, char *value, size_t size);
long hw_setting_int(const char *key, long fallback);
/* Appends one line to the request log: the stand-in's record of power, reset and LED requests. */
void hw_record(const char *fmt, ...);
void hw_set_last_error(uint32_t code);

/* sync.c */
int sync_named_event(const char *name, int op);          /* op: 1 pulse, 2 reset, 3 set; creates it when missing */
int sync_named_event_state(const char *name);            /* 1 set, 0 reset, -1 no such event */
void sync_keep_named_event(const char *name, int manual, int initial);
/* window.c */
int window_post(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam);
#pragma GCC visibility pop
#endif

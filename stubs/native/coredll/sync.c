/* Stand-in for the Windows CE kernel objects of coredll.dll that the MiveRix.Embedded utility parts
 * use: events, named or not (CreateEventW, EventModify), point-to-point message queues (CreateMsgQueue,
 * ReadMsgQueue, CloseMsgQueue), the power manager's notifications (RequestPowerNotifications,
 * StopPowerNotifications), WaitForSingleObject, WaitForMultipleObjects and CloseHandle. Waits really
 * block and wake, within this process.
 *
 * StandInPowerBroadcast(message, flags) lets a test (or any caller) play the power manager: it puts a
 * POWER_BROADCAST into every queue whose notifications ask for that message; a PBT_POWERINFOCHANGE
 * carries the battery state of the device settings (see hardware.c). */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "hardware.h"

#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define ERROR_ALREADY_EXISTS 183
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define HANDLE_BASE 0x10000

enum type { EVENT = 1, QUEUE, POWER_REQUEST };

typedef struct message {
    struct message *next;
    uint32_t size;
    unsigned char data[];
} message;

typedef struct object {
    enum type type;
    int refs;
    /* event */
    WCHAR name[64];
    int named, manual, state;
    unsigned pulses;
    /* queue */
    message *head, *tail;
    uint32_t count, max_messages, max_size;
    /* power request */
    struct object *queue;
    uint32_t flags;
    int active;
    struct object *next; /* list of named events, or of power requests */
} object;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static object **handles;
static size_t handle_count, handle_cap;
static object *named_events, *power_requests;

static void init(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&changed, &attr);
}

static void enter(void)
{
    pthread_once(&once, init);
    pthread_mutex_lock(&lock);
}

static void leave(void)
{
    pthread_mutex_unlock(&lock);
}

/* Handles are never reused, so a handle closed twice cannot reach a newer object. */
static intptr_t new_handle(object *o)
{
    if (handle_count == handle_cap) {
        handle_cap = handle_cap ? handle_cap * 2 : 64;
        handles = realloc(handles, handle_cap * sizeof *handles);
    }
    handles[handle_count] = o;
    o->refs++;
    return HANDLE_BASE + (intptr_t)handle_count++;
}

static object *lookup(intptr_t h)
{
    if (h < HANDLE_BASE || (size_t)(h - HANDLE_BASE) >= handle_count)
        return NULL;
    return handles[h - HANDLE_BASE];
}

static void unlink_from(object **list, object *o)
{
    for (; *list; list = &(*list)->next)
        if (*list == o) {
            *list = o->next;
            return;
        }
}

static void release(object *o)
{
    message *m;
    if (--o->refs > 0)
        return;
    if (o->type == EVENT && o->named)
        unlink_from(&named_events, o);
    if (o->type == POWER_REQUEST) {
        unlink_from(&power_requests, o);
        release(o->queue);
    }
    while ((m = o->head)) {
        o->head = m->next;
        free(m);
    }
    free(o);
}

static object *find_named(const WCHAR *name)
{
    object *o;
    for (o = named_events; o; o = o->next)
        if (hw_wcseq(o->name, name))
            return o;
    return NULL;
}

static object *create_event(int manual, int initial, const WCHAR *name)
{
    object *o = calloc(1, sizeof *o);
    o->type = EVENT;
    o->manual = manual;
    o->state = initial;
    if (name) {
        o->named = 1;
        hw_wcscopy(o->name, 64, name);
        o->next = named_events;
        named_events = o;
    }
    return o;
}

static void modify(object *o, int op)
{
    if (op == 1) { /* pulse: wakes the threads waiting now, then leaves the event reset */
        o->pulses++;
        o->state = 0;
    } else {
        o->state = op == 3;
    }
    pthread_cond_broadcast(&changed);
}

intptr_t CreateEventW(void *attributes, int manual, int initial, const WCHAR *name)
{
    object *o;
    intptr_t h;

    enter();
    if (name && *name && (o = find_named(name))) {
        hw_set_last_error(ERROR_ALREADY_EXISTS);
    } else {
        o = create_event(manual, initial, name && *name ? name : NULL);
        hw_set_last_error(0);
    }
    h = new_handle(o);
    leave();
    return h;
}

int EventModify(intptr_t h, int op)
{
    object *o;
    int ok = 0;

    enter();
    if ((o = lookup(h)) && o->type == EVENT && op >= 1 && op <= 3) {
        modify(o, op);
        ok = 1;
    }
    leave();
    if (!ok)
        hw_set_last_error(ERROR_INVALID_HANDLE);
    return ok;
}

int CloseHandle(intptr_t h)
{
    object *o;
    int ok = 0;

    enter();
    if ((o = lookup(h))) {
        handles[h - HANDLE_BASE] = NULL;
        release(o);
        ok = 1;
        pthread_cond_broadcast(&changed);
    }
    leave();
    if (!ok)
        hw_set_last_error(ERROR_INVALID_HANDLE);
    return ok;
}

/* ---- waits ---- */

static int signalled(object *o, unsigned pulses_at_start)
{
    if (o->type == EVENT)
        return o->state || o->pulses != pulses_at_start;
    if (o->type == QUEUE)
        return o->count > 0;
    return 0;
}

static void consume(object *o)
{
    if (o->type == EVENT && !o->manual)
        o->state = 0;
}

static uint32_t wait_objects(uint32_t n, const intptr_t *hs, int all, uint32_t ms)
{
    object *objs[64];
    unsigned pulses[64];
    struct timespec deadline;
    uint32_t i, result = WAIT_FAILED;
    int timed_out = 0;

    if (n == 0 || n > 64)
        return WAIT_FAILED;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    deadline.tv_sec += ms / 1000;
    deadline.tv_nsec += (long)(ms % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L)
        deadline.tv_sec++, deadline.tv_nsec -= 1000000000L;

    enter();
    for (i = 0; i < n; i++) {
        if (!(objs[i] = lookup(hs[i])) || objs[i]->type == POWER_REQUEST) {
            while (i--)
                release(objs[i]);
            leave();
            hw_set_last_error(ERROR_INVALID_HANDLE);
            return WAIT_FAILED;
        }
        objs[i]->refs++;
        pulses[i] = objs[i]->pulses;
    }
    for (;;) {
        uint32_t ready = 0, first = n;
        for (i = 0; i < n; i++)
            if (signalled(objs[i], pulses[i])) {
                ready++;
                if (first == n)
                    first = i;
            }
        if (!all && first < n) {
            consume(objs[first]);
            result = first;
            break;
        }
        if (all && ready == n) {
            for (i = 0; i < n; i++)
                consume(objs[i]);
            result = 0;
            break;
        }
        if (timed_out || ms == 0) {
            result = WAIT_TIMEOUT;
            break;
        }
        if (ms == INFINITE)
            pthread_cond_wait(&changed, &lock);
        else if (pthread_cond_timedwait(&changed, &lock, &deadline) == ETIMEDOUT)
            timed_out = 1;
    }
    for (i = 0; i < n; i++)
        release(objs[i]);
    leave();
    return result;
}

uint32_t WaitForSingleObject(intptr_t h, uint32_t ms)
{
    return wait_objects(1, &h, 0, ms);
}

uint32_t WaitForMultipleObjects(uint32_t n, const intptr_t *hs, int all, uint32_t ms)
{
    return wait_objects(n, hs, all, ms);
}

/* ---- message queues ---- */

typedef struct {
    uint32_t dwSize, dwFlags, dwMaxMessages, cbMaxMessage;
    int32_t bReadAccess;
} MSGQUEUEOPTIONS;

intptr_t CreateMsgQueue(const WCHAR *name, const MSGQUEUEOPTIONS *options)
{
    object *o;
    intptr_t h;

    if (!options || options->dwSize < sizeof *options)
        return 0;
    o = calloc(1, sizeof *o);
    o->type = QUEUE;
    o->max_messages = options->dwMaxMessages ? options->dwMaxMessages : 0xFFFFFFFFu;
    o->max_size = options->cbMaxMessage;
    enter();
    h = new_handle(o);
    leave();
    return h;
}

int CloseMsgQueue(intptr_t h)
{
    object *o;
    enter();
    o = lookup(h);
    leave();
    if (!o || o->type != QUEUE) {
        hw_set_last_error(ERROR_INVALID_HANDLE);
        return 0;
    }
    return CloseHandle(h);
}

static int queue_write(object *q, const void *data, uint32_t size)
{
    message *m;
    if (q->count >= q->max_messages || size > q->max_size)
        return 0;
    m = malloc(sizeof *m + size);
    m->next = NULL;
    m->size = size;
    memcpy(m->data, data, size);
    if (q->tail)
        q->tail->next = m;
    else
        q->head = m;
    q->tail = m;
    q->count++;
    pthread_cond_broadcast(&changed);
    return 1;
}

int ReadMsgQueue(intptr_t h, void *buffer, uint32_t size, uint32_t *read, int32_t timeout, uint32_t *flags)
{
    object *o;
    message *m;
    int ok = 0;

    if (read)
        *read = 0;
    enter();
    o = lookup(h);
    leave();
    if (!o || o->type != QUEUE) {
        hw_set_last_error(ERROR_INVALID_HANDLE);
        return 0;
    }
    if (wait_objects(1, &h, 0, (uint32_t)timeout) != 0) {
        hw_set_last_error(1460); /* ERROR_TIMEOUT */
        return 0;
    }
    enter();
    if ((o = lookup(h)) && (m = o->head)) {
        if (m->size > size) {
            hw_set_last_error(ERROR_INSUFFICIENT_BUFFER);
        } else {
            o->head = m->next;
            if (!o->head)
                o->tail = NULL;
            o->count--;
            memcpy(buffer, m->data, m->size);
            if (read)
                *read = m->size;
            if (flags)
                *flags = 0;
            free(m);
            ok = 1;
        }
    }
    leave();
    return ok;
}

/* ---- power notifications ---- */

intptr_t RequestPowerNotifications(intptr_t queue, uint32_t flags)
{
    object *q, *o;
    intptr_t h = 0;

    enter();
    if ((q = lookup(queue)) && q->type == QUEUE) {
        o = calloc(1, sizeof *o);
        o->type = POWER_REQUEST;
        o->queue = q;
        q->refs++;
        o->flags = flags;
        o->active = 1;
        o->next = power_requests;
        power_requests = o;
        h = new_handle(o);
    }
    leave();
    if (!h)
        hw_set_last_error(ERROR_INVALID_HANDLE);
    return h;
}

int StopPowerNotifications(intptr_t h)
{
    object *o;
    int ok = 0;

    enter();
    if ((o = lookup(h)) && o->type == POWER_REQUEST) {
        /* The request ends with its handle, as the power manager frees it here. */
        handles[h - HANDLE_BASE] = NULL;
        release(o);
        ok = 1;
    }
    leave();
    return ok;
}

#define PBT_POWERINFOCHANGE 0x08

typedef struct {
    uint32_t Message, Flags, Length;
    unsigned char SystemPowerState[32];
} POWER_BROADCAST;

int StandInPowerBroadcast(uint32_t message, uint32_t flags)
{
    POWER_BROADCAST pb;
    object *o;
    int delivered = 0;

    memset(&pb, 0, sizeof pb);
    pb.Message = message;
    pb.Flags = flags;
    if (message == PBT_POWERINFOCHANGE) {
        /* POWER_BROADCAST_POWER_INFO: levels, four life times (unknown), then the status bytes. */
        uint32_t unknown = 0xFFFFFFFFu;
        int i;
        for (i = 1; i <= 4; i++)
            memcpy(pb.SystemPowerState + 4 * i, &unknown, 4);
        pb.SystemPowerState[20] = (uint8_t)hw_setting_int("ACLineStatus", 255);
        pb.SystemPowerState[21] = (uint8_t)hw_setting_int("BatteryFlag", 255);
        pb.SystemPowerState[22] = (uint8_t)hw_setting_int("BatteryLifePercent", 255);
        pb.SystemPowerState[23] = 255;
        pb.SystemPowerState[24] = 255;
        pb.Length = 25;
    }
    enter();
    for (o = power_requests; o; o = o->next)
        if (o->active && (o->flags & message) && queue_write(o->queue, &pb, 12 + pb.Length))
            delivered++;
    leave();
    return delivered;
}

/* ---- named events held by the device's drivers (hardware.c) ---- */

static object *driver_event(const char *name, int manual, int initial)
{
    WCHAR wname[64];
    object *o;
    hw_ascii_to_w(wname, 64, name);
    if (!(o = find_named(wname))) {
        o = create_event(manual, initial, wname);
        o->refs = 1; /* the driver's own reference, never dropped */
    }
    return o;
}

void sync_keep_named_event(const char *name, int manual, int initial)
{
    enter();
    driver_event(name, manual, initial);
    leave();
}

int sync_named_event(const char *name, int op)
{
    enter();
    modify(driver_event(name, 1, 0), op);
    leave();
    return 1;
}

int sync_named_event_state(const char *name)
{
    WCHAR wname[64];
    object *o;
    int state;
    hw_ascii_to_w(wname, 64, name);
    enter();
    state = (o = find_named(wname)) ? o->state : -1;
    leave();
    return state;
}

/* Stand-in for the CANopen master card's drivers I8123W.dll and I87123.dll.
 * It simulates the card's slots and the CANopen nodes on the bus, which it
 * reads from the file named by the environment variable CPM_BUS. The same
 * file is built twice, -DCPM_PREFIX choosing the names of the entry points:
 *   cc -shared -fPIC -O2 -Wall -DCPM_PREFIX=I8123  -o libI8123W.so stubs/driver.c
 *   cc -shared -fPIC -O2 -Wall -DCPM_PREFIX=I87123 -o libI87123.so stubs/driver.c
 * It is not the maker's driver: no card, no CAN bus, only what the callers need. */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#ifndef CPM_PREFIX
#error "build with -DCPM_PREFIX=I8123 or -DCPM_PREFIX=I87123"
#endif
#define CAT_(a, b) a##b
#define CAT(a, b) CAT_(a, b)
#define API(name) CAT(CPM_PREFIX, _##name)
#define EXPORT __attribute__((visibility("default")))
#define IS_I87123 1 /* CAT(IS_, CPM_PREFIX) is 1 only for the I87123 build */

#define VERSION 0x0100
#define NSLOT 8
#define NNODE 128
#define NOBJ 64     /* objects per node */
#define OBJLEN 64   /* bytes per object */
#define NPDO 8      /* per kind, per node */
#define NBUSOBJ 2048
#define NQ 256
#define NSYNC 5

enum { OK = 0, E_SLOT = 3, E_CONFIG = 5, E_INIT = 6, E_NOTINIT = 7, E_NODE = 9,
       E_EXIST = 10, E_CMD = 13, E_EMPTY = 15, E_MEM = 16, E_ABORT = 25, E_PDOLEN = 26,
       E_COBID = 27, E_PDOINST = 28, E_PDONUM = 30, E_PDOSET = 31, E_ENTRY = 32,
       E_SETCOB = 33, E_CYCFULL = 34, E_DATALEN = 36, E_EDSLOAD = 50, E_EDSFMT = 51 };
enum { ST_STOPPED = 4, ST_OPER = 5, ST_PREOP = 127 };
enum { RX = 0, TX = 1 };

typedef void (*isr_t)(void);

typedef struct { uint16_t index; uint8_t sub, len; uint8_t data[OBJLEN]; } Obj;

typedef struct {
    uint8_t used, txtype, nent, dlen, isnew;
    uint16_t cobid, no, timer;
    uint32_t map[8];      /* index << 16 | sub << 8 | bits */
    uint8_t data[8];      /* last data sent (TPDO) or written (RPDO) */
    int64_t t0;           /* event timer reference, ms */
} Pdo;

typedef struct {
    uint8_t added, state, life, emcynew;
    uint16_t guard, hbprod, hbcons, syncid, emcyid;
    uint8_t emcy[8];
    int nobj;
    Obj obj[NOBJ];
    Pdo pdo[2][NPDO];     /* [RX] receive PDOs, [TX] transmit PDOs */
} Node;

typedef struct { uint8_t node; Obj o; } BusObj;
typedef struct { uint16_t cobid, timer; uint32_t times; int64_t t0; } Sync;

typedef struct {
    uint8_t init, mode, master;
    uint16_t timeout;
    isr_t nmtisr, emcyisr;
    /* the bus as the file gives it */
    uint8_t onbus[NNODE], hasemcy[NNODE];
    char name[NNODE][OBJLEN + 1];
    uint8_t emcy[NNODE][8];
    int nbusobj;
    BusObj busobj[NBUSOBJ];
    /* what the master has made of it */
    Node node[NNODE];
    int nsync;
    Sync sync[NSYNC];
} Slot;

typedef struct { uint8_t slot, node, mode; uint8_t data[8]; } Event;
typedef struct { Event e[NQ]; unsigned head, count; } Queue;

static Slot slots[NSLOT];
static Queue nmtq, emcyq;

static int64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* ---- checks ---- */

static uint16_t chk(uint8_t s)
{ return s >= NSLOT ? E_SLOT : !slots[s].init ? E_NOTINIT : OK; }

static Node *added(uint8_t s, uint8_t n)
{ return n > 0 && n < NNODE && slots[s].node[n].added ? &slots[s].node[n] : NULL; }

#define CHECK_SLOT(s) do { uint16_t rc_ = chk(s); if (rc_) return rc_; } while (0)
#define GET_NODE(d, s, n) CHECK_SLOT(s); Node *d = added(s, n); if (!d) return E_NODE
#define GET_PDO(p, d, k, s, cobid) \
    CHECK_SLOT(s); Node *d; int k; Pdo *p = pdo_find(&slots[s], cobid, &d, &k); if (!p) return E_COBID

/* ---- events ---- */

static void push(Queue *q, const Event *ev)
{
    if (q->count == NQ) { q->head = (q->head + 1) % NQ; q->count--; } /* drop the oldest */
    q->e[(q->head + q->count) % NQ] = *ev;
    q->count++;
}

static int pop(Queue *q, Event *ev)
{
    if (!q->count) return 0;
    *ev = q->e[q->head];
    q->head = (q->head + 1) % NQ;
    q->count--;
    return 1;
}

static void raise_nmt(int s, int n, int mode)
{
    Event ev = { (uint8_t)s, (uint8_t)n, (uint8_t)mode, {0} };
    push(&nmtq, &ev);
    if (slots[s].nmtisr) slots[s].nmtisr();
}

static void raise_emcy(int s, int n)
{
    Node *d = &slots[s].node[n];
    Event ev = { (uint8_t)s, (uint8_t)n, 0, {0} };
    memcpy(d->emcy, slots[s].emcy[n], 8);
    d->emcynew = 1;
    memcpy(ev.data, d->emcy, 8);
    push(&emcyq, &ev);
    if (slots[s].emcyisr) slots[s].emcyisr();
}

/* ---- objects ---- */

static Obj *obj_find(Node *d, uint16_t index, uint8_t sub)
{
    for (int i = 0; i < d->nobj; i++)
        if (d->obj[i].index == index && d->obj[i].sub == sub) return &d->obj[i];
    return NULL;
}

static int obj_set(Node *d, uint16_t index, uint8_t sub, const uint8_t *data, unsigned len)
{
    Obj *o = obj_find(d, index, sub);
    if (!o) {
        if (d->nobj == NOBJ) return 0;
        o = &d->obj[d->nobj++];
        o->index = index;
        o->sub = sub;
    }
    if (len > OBJLEN) len = OBJLEN;
    memcpy(o->data, data, len);
    o->len = (uint8_t)len;
    return 1;
}

static void load_objects(Slot *S, int n)
{
    Node *d = &S->node[n];
    d->nobj = 0;
    obj_set(d, 0x1008, 0, (const uint8_t *)S->name[n], strlen(S->name[n]));
    for (int i = 0; i < S->nbusobj; i++)
        if (S->busobj[i].node == n)
            obj_set(d, S->busobj[i].o.index, S->busobj[i].o.sub, S->busobj[i].o.data, S->busobj[i].o.len);
}

/* ---- PDOs ---- */

/* copy n bits from src at bit sp to dst at bit dp, little-endian bit order */
static void copybits(uint8_t *dst, int dp, const uint8_t *src, int sp, int n)
{
    for (int i = 0; i < n; i++) {
        int b = (src[(sp + i) >> 3] >> ((sp + i) & 7)) & 1;
        uint8_t m = (uint8_t)(1u << ((dp + i) & 7));
        if (b) dst[(dp + i) >> 3] |= m; else dst[(dp + i) >> 3] &= (uint8_t)~m;
    }
}

static unsigned mapbits(const uint32_t *map, int cnt)
{ unsigned bits = 0; for (int i = 0; i < cnt; i++) bits += map[i] & 0xFF; return bits; }

static Pdo *pdo_find(Slot *S, uint16_t cobid, Node **node, int *rxtx)
{
    for (int n = 1; n < NNODE; n++) {
        if (!S->node[n].added) continue;
        for (int k = 0; k < 2; k++)
            for (int i = 0; i < NPDO; i++) {
                Pdo *p = &S->node[n].pdo[k][i];
                if (p->used && p->cobid == cobid) {
                    if (node) *node = &S->node[n];
                    if (rxtx) *rxtx = k;
                    return p;
                }
            }
    }
    return NULL;
}

static Pdo *pdo_by_no(Node *d, int rxtx, uint16_t no)
{
    for (int i = 0; i < NPDO; i++)
        if (d->pdo[rxtx][i].used && d->pdo[rxtx][i].no == no) return &d->pdo[rxtx][i];
    return NULL;
}

static uint16_t pdo_install(Slot *S, Node *d, uint16_t cobid, uint8_t rxtx, uint16_t no, Pdo **out)
{
    if (rxtx > 1) return E_PDOINST;
    if (cobid == 0 || cobid > 0x7FF || pdo_find(S, cobid, NULL, NULL)) return E_COBID;
    for (int i = 0; i < NPDO; i++) {
        Pdo *p = &d->pdo[rxtx][i];
        if (p->used) continue;
        memset(p, 0, sizeof *p);
        p->used = 1;
        p->cobid = cobid;
        p->no = no;
        p->txtype = 255;
        p->t0 = now_ms();
        if (out) *out = p;
        return OK;
    }
    return E_PDONUM;
}

/* the data a TPDO carries, from its mapping over the node's objects now */
static void tpdo_build(Node *d, Pdo *p)
{
    int pos = 0;
    memset(p->data, 0, 8);
    for (int i = 0; i < p->nent; i++) {
        uint8_t tmp[8] = {0};
        int bits = p->map[i] & 0xFF;
        Obj *o = obj_find(d, (uint16_t)(p->map[i] >> 16), (uint8_t)(p->map[i] >> 8));
        if (o) memcpy(tmp, o->data, o->len < 8 ? o->len : 8);
        if (pos + bits > 64) bits = 64 - pos;
        copybits(p->data, pos, tmp, 0, bits);
        pos += bits;
    }
    p->dlen = (uint8_t)((pos + 7) / 8);
}

/* event timer sends, worked out when someone looks */
static void tpdo_tick(Node *d, Pdo *p)
{
    if (d->state != ST_OPER || !p->timer) return;
    int64_t now = now_ms(), el = now - p->t0;
    if (el < p->timer) return;
    p->t0 += el / p->timer * p->timer;
    tpdo_build(d, p);
    p->isnew = 1;
}

/* an RPDO's bits from 'from' to 'to' reach the node: store them into the mapped objects */
static void rpdo_store(Node *d, Pdo *p, int from, int to)
{
    int pos = 0;
    for (int i = 0; i < p->nent && pos < 64; i++) {
        int bits = p->map[i] & 0xFF;
        if (pos + bits > 64) bits = 64 - pos;
        if (bits && pos < to && pos + bits > from) {
            uint8_t tmp[8] = {0};
            copybits(tmp, 0, p->data, pos, bits);
            obj_set(d, (uint16_t)(p->map[i] >> 16), (uint8_t)(p->map[i] >> 8), tmp, (unsigned)(bits + 7) / 8);
        }
        pos += bits;
    }
}

static void default_pdos(Slot *S, Node *d, int n)
{
    static const uint16_t rbase[4] = { 0x200, 0x300, 0x400, 0x500 };
    static const uint16_t tbase[4] = { 0x180, 0x280, 0x380, 0x480 };
    for (int k = 0; k < 4; k++)
        for (int rxtx = 0; rxtx < 2; rxtx++) {
            Pdo *p;
            uint16_t cob = (uint16_t)((rxtx ? tbase[k] : rbase[k]) + n);
            if (pdo_install(S, d, cob, (uint8_t)rxtx, (uint16_t)(k + 1), &p)) continue;
            if (k == 0) {
                uint32_t idx = rxtx ? 0x6000 : 0x6200;
                for (int e = 0; e < 8; e++) p->map[e] = idx << 16 | (uint32_t)(e + 1) << 8 | 8;
                p->nent = 8;
            } else {
                uint32_t idx = rxtx ? 0x6401 : 0x6411;
                for (int e = 0; e < 4; e++) p->map[e] = idx << 16 | (uint32_t)((k - 1) * 4 + e + 1) << 8 | 16;
                p->nent = 4;
            }
        }
}

/* ---- NMT ---- */

static void set_state(int s, int n, uint8_t st)
{
    Node *d = &slots[s].node[n];
    uint8_t old = d->state;
    d->state = st;
    if (st != ST_OPER || old == ST_OPER) return;
    int64_t now = now_ms();
    for (int i = 0; i < NPDO; i++) d->pdo[TX][i].t0 = now;
    if (slots[s].hasemcy[n]) raise_emcy(s, n);
}

static void nmt_cmd(int s, int n, uint8_t cmd)
{
    Node *d = &slots[s].node[n];
    int mode;
    switch (cmd) {
    case 1: set_state(s, n, ST_OPER); break;
    case 2: set_state(s, n, ST_STOPPED); break;
    case 128: set_state(s, n, ST_PREOP); break;
    case 129: case 130:
        mode = d->guard ? 1 : d->hbcons ? 2 : 0;
        if (cmd == 129) load_objects(&slots[s], n);
        d->guard = d->hbprod = d->hbcons = 0;
        d->life = 0;
        for (int i = 0; i < NPDO; i++) d->pdo[TX][i].timer = 0;
        set_state(s, n, ST_PREOP);
        if (mode) raise_nmt(s, n, mode);
        break;
    }
}

/* ---- the bus file ---- */

static void bus_read(Slot *S)
{
    const char *path = getenv("CPM_BUS");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[1024], kw[16];
    if (!f) return;
    while (fgets(line, sizeof line, f)) {
        char *h = strchr(line, '#'), *tok[2 + OBJLEN + 2];
        int n, pos = 0, nt = 0;
        if (h) *h = 0;
        if (sscanf(line, " %15s %d %n", kw, &n, &pos) < 2 || n < 1 || n >= NNODE) continue;
        if (!strcmp(kw, "node")) {
            char *name = line + pos, *end = name + strlen(name);
            while (end > name && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) *--end = 0;
            S->onbus[n] = 1;
            snprintf(S->name[n], sizeof S->name[n], "%s", name);
            continue;
        }
        for (char *t = strtok(line + pos, " \t\r\n"); t && nt < (int)(sizeof tok / sizeof *tok); t = strtok(NULL, " \t\r\n"))
            tok[nt++] = t;
        if (!strcmp(kw, "od") && nt >= 3 && S->nbusobj < NBUSOBJ) {
            BusObj *b = &S->busobj[S->nbusobj++];
            b->node = (uint8_t)n;
            b->o.index = (uint16_t)strtoul(tok[0], NULL, 16);
            b->o.sub = (uint8_t)strtoul(tok[1], NULL, 16);
            b->o.len = 0;
            for (int i = 2; i < nt && b->o.len < OBJLEN; i++)
                b->o.data[b->o.len++] = (uint8_t)strtoul(tok[i], NULL, 16);
        } else if (!strcmp(kw, "emcy")) {
            S->hasemcy[n] = 1;
            memset(S->emcy[n], 0, 8);
            for (int i = 0; i < nt && i < 8; i++) S->emcy[n][i] = (uint8_t)strtoul(tok[i], NULL, 16);
        }
    }
    fclose(f);
}

static void slot_clear(Slot *S)
{ uint16_t timeout = S->timeout; memset(S, 0, sizeof *S); S->timeout = timeout; }

static uint16_t add_node(uint8_t s, uint8_t n)
{
    Slot *S = &slots[s];
    if (n == 0 || n >= NNODE || !S->onbus[n]) return E_NODE;
    Node *d = &S->node[n];
    if (d->added) return E_EXIST;
    memset(d, 0, sizeof *d);
    d->added = 1;
    d->state = ST_PREOP;
    d->syncid = 0x80;
    d->emcyid = (uint16_t)(0x80 + n);
    load_objects(S, n);
    default_pdos(S, d, n);
    set_state(s, n, ST_OPER);
    return OK;
}

/* ==== entry points ==== */

/* -- master -- */

EXPORT uint16_t API(GetVersion)(void) { return VERSION; }

EXPORT void API(SetFunctionTimeout)(uint8_t s, uint16_t t)
{ if (s < NSLOT) slots[s].timeout = t; }

#if CAT(IS_, CPM_PREFIX)
EXPORT uint16_t API(InitMaster)(uint8_t s, void *com, uint8_t node, uint8_t baud, uint8_t block)
#else
EXPORT uint16_t API(InitMaster)(uint8_t s, uint8_t node, uint8_t baud, uint8_t block)
#endif
{
    if (s >= NSLOT) return E_SLOT;
    if (node == 0 || node >= NNODE || baud > 7) return E_CONFIG;
    if (slots[s].init) return E_INIT;
    slot_clear(&slots[s]);
    bus_read(&slots[s]);
    slots[s].master = node;
    slots[s].init = 1;
    return OK;
}

EXPORT uint16_t API(ShutdownMaster)(uint8_t s)
{ CHECK_SLOT(s); slot_clear(&slots[s]); return OK; }

EXPORT uint16_t API(SetMasterMode)(uint8_t s, uint8_t mode, uint8_t block)
{ CHECK_SLOT(s); slots[s].mode = mode; return OK; }

EXPORT uint16_t API(GetMasterMode)(uint8_t s, uint8_t *mode, uint8_t block)
{ CHECK_SLOT(s); *mode = slots[s].mode; return OK; }

EXPORT uint16_t API(GetFirmwareVersion)(uint8_t s, uint16_t *ver, uint8_t block)
{ CHECK_SLOT(s); *ver = VERSION; return OK; }

/* -- nodes -- */

EXPORT uint16_t API(ScanNode)(uint8_t s, uint8_t from, uint8_t to, uint8_t *list, uint8_t block)
{
    CHECK_SLOT(s);
    for (int n = 0; n < NNODE; n++) list[n] = n >= from && n <= to && slots[s].onbus[n];
    return OK;
}

EXPORT uint16_t API(GetNodeList)(uint8_t s, uint8_t *list, uint8_t block)
{ CHECK_SLOT(s); for (int n = 0; n < NNODE; n++) list[n] = slots[s].node[n].added; return OK; }

EXPORT uint16_t API(AddNode)(uint8_t s, uint8_t n, uint8_t addmode, uint16_t delay, uint16_t restimeout, uint8_t block)
{ CHECK_SLOT(s); return add_node(s, n); }

EXPORT uint16_t API(EDS_Load)(uint8_t s, uint8_t n, const char *path, uint16_t delay, uint16_t restimeout, uint8_t block)
{
    CHECK_SLOT(s);
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[1024];
    int found = 0;
    if (!f) return E_EDSLOAD;
    while (!found && fgets(line, sizeof line, f)) {
        char *p = line + strspn(line, " \t");
        found = !strncasecmp(p, "[DeviceInfo]", 12);
    }
    fclose(f);
    return found ? add_node(s, n) : E_EDSFMT;
}

EXPORT uint16_t API(RemoveNode)(uint8_t s, uint8_t n, uint8_t block)
{ GET_NODE(d, s, n); memset(d, 0, sizeof *d); return OK; }

/* -- NMT -- */

EXPORT uint16_t API(NMTChangeState)(uint8_t s, uint8_t n, uint8_t cmd, uint8_t block)
{
    CHECK_SLOT(s);
    if (n && !added(s, n)) return E_NODE;
    if (cmd != 1 && cmd != 2 && cmd != 128 && cmd != 129 && cmd != 130) return E_CMD;
    for (int i = n ? n : 1; i <= (n ? n : NNODE - 1); i++)
        if (slots[s].node[i].added) nmt_cmd(s, i, cmd);
    return OK;
}

EXPORT uint16_t API(NMTGetState)(uint8_t s, uint8_t n, uint8_t *state, uint8_t block)
{ GET_NODE(d, s, n); *state = d->state; return OK; }

EXPORT uint16_t API(NMTGuarding)(uint8_t s, uint8_t n, uint16_t guard, uint8_t life, uint8_t block)
{
    GET_NODE(d, s, n);
    d->guard = guard, d->life = life;
    return OK;
}

EXPORT uint16_t API(NMTHeartbeat)(uint8_t s, uint8_t n, uint16_t producer, uint16_t consumer, uint8_t block)
{
    GET_NODE(d, s, n);
    d->hbprod = producer, d->hbcons = consumer;
    return OK;
}

/* -- events -- */

EXPORT uint16_t API(InstallNMTErrISR)(uint8_t s, isr_t isr)
{ CHECK_SLOT(s); slots[s].nmtisr = isr; return OK; }

EXPORT uint16_t API(InstallEMCYISR)(uint8_t s, isr_t isr)
{ CHECK_SLOT(s); slots[s].emcyisr = isr; return OK; }

EXPORT uint16_t API(GetNMTError)(uint8_t *s, uint8_t *n, uint8_t *mode)
{
    Event ev = {0};
    uint16_t rc = pop(&nmtq, &ev) ? OK : E_EMPTY;
    *s = ev.slot;
    *n = ev.node;
    *mode = ev.mode;
    return rc;
}

EXPORT uint16_t API(GetEMCYData)(uint8_t *s, uint8_t *n, uint8_t *data)
{
    Event ev = {0};
    uint16_t rc = pop(&emcyq, &ev) ? OK : E_EMPTY;
    *s = ev.slot;
    *n = ev.node;
    memcpy(data, ev.data, 8);
    return rc;
}

EXPORT uint16_t API(ReadLastEMCY)(uint8_t s, uint8_t n, uint8_t *isnew, uint8_t *data, uint8_t block)
{
    GET_NODE(d, s, n);
    memcpy(data, d->emcy, 8);
    *isnew = d->emcynew;
    d->emcynew = 0;
    return OK;
}

/* -- SDO -- */

EXPORT uint16_t API(SDOReadData)(uint8_t s, uint8_t n, uint16_t index, uint8_t sub, uint32_t *rdlen, uint8_t *rdata, uint8_t block)
{
    GET_NODE(d, s, n);
    Obj *o = obj_find(d, index, sub);
    if (!o) {
        static const uint8_t abort_code[4] = { 0x00, 0x00, 0x02, 0x06 }; /* 0x06020000 */
        memcpy(rdata, abort_code, 4);
        *rdlen = 4;
        return E_ABORT;
    }
    memcpy(rdata, o->data, o->len);
    *rdlen = o->len;
    return OK;
}

EXPORT uint16_t API(SDOWriteData)(uint8_t s, uint8_t n, uint16_t index, uint8_t sub, uint32_t tdlen, uint8_t *tdata,
                                  uint16_t *rdlen, uint8_t *rdata, uint8_t block)
{
    GET_NODE(d, s, n);
    *rdlen = 0;
    if (tdlen == 0 || tdlen > OBJLEN) return E_DATALEN;
    if (!obj_set(d, index, sub, tdata, tdlen)) return E_MEM;
    if (index >= 0x1800 && index <= 0x19FF && (sub == 2 || sub == 5)) {
        Pdo *p = pdo_by_no(d, TX, (uint16_t)(index - 0x1800 + 1));
        if (p && sub == 2) p->txtype = tdata[0];
        if (p && sub == 5) {
            p->timer = (uint16_t)(tdata[0] | (tdlen > 1 ? tdata[1] << 8 : 0));
            p->t0 = now_ms();
        }
    }
    return OK;
}

EXPORT uint16_t API(SDOAbortTransmit)(uint8_t s, uint8_t n, uint16_t index, uint8_t sub, uint32_t code, uint8_t block)
{ GET_NODE(d, s, n); return OK; }

/* -- PDO data -- */

EXPORT uint16_t API(PDOWrite)(uint8_t s, uint16_t cobid, uint8_t offset, uint8_t len, uint8_t *data, uint8_t block)
{
    GET_PDO(p, d, rxtx, s, cobid);
    if (rxtx != RX) return E_PDOSET;
    if (offset + len > 8) return E_PDOLEN;
    memcpy(p->data + offset, data, len);
    if (offset + len > p->dlen) p->dlen = (uint8_t)(offset + len);
    p->isnew = 1;
    rpdo_store(d, p, offset * 8, (offset + len) * 8);
    return OK;
}

EXPORT uint16_t API(PDORemote)(uint8_t s, uint16_t cobid, uint8_t *dlen, uint8_t *data, uint8_t block)
{
    GET_PDO(p, d, rxtx, s, cobid);
    if (rxtx != TX) return E_PDOSET;
    tpdo_build(d, p);
    p->isnew = 1;
    *dlen = p->dlen;
    memcpy(data, p->data, p->dlen);
    return OK;
}

EXPORT uint16_t API(GetPDOLastData)(uint8_t s, uint16_t cobid, uint8_t *isnew, uint8_t *dlen, uint8_t *data, uint8_t block)
{
    GET_PDO(p, d, rxtx, s, cobid);
    if (rxtx == TX) tpdo_tick(d, p);
    *isnew = p->isnew;
    p->isnew = 0;
    *dlen = p->dlen;
    memcpy(data, p->data, p->dlen);
    return OK;
}

/* -- PDO configuration -- */

static uint16_t pdo_ids(uint8_t s, uint8_t n, int rxtx, uint8_t *cnt, uint16_t *list)
{
    GET_NODE(d, s, n);
    *cnt = 0;
    for (int i = 0; i < NPDO; i++)
        if (d->pdo[rxtx][i].used) list[(*cnt)++] = d->pdo[rxtx][i].cobid;
    return OK;
}

EXPORT uint16_t API(GetRxPDOID)(uint8_t s, uint8_t n, uint8_t *cnt, uint16_t *list, uint8_t block)
{ return pdo_ids(s, n, RX, cnt, list); }

EXPORT uint16_t API(GetTxPDOID)(uint8_t s, uint8_t n, uint8_t *cnt, uint16_t *list, uint8_t block)
{ return pdo_ids(s, n, TX, cnt, list); }

EXPORT uint16_t API(GetPDOMapInfo)(uint8_t s, uint16_t cobid, uint16_t *no, uint8_t *rxtx, uint8_t *txtype,
                                   uint16_t *timer, uint8_t *cnt, uint32_t *map, uint8_t block)
{
    GET_PDO(p, d, k, s, cobid);
    *no = p->no;
    *rxtx = (uint8_t)k;
    *txtype = p->txtype;
    *timer = p->timer;
    *cnt = p->nent;
    memcpy(map, p->map, p->nent * sizeof *map);
    return OK;
}

EXPORT uint16_t API(InstallPDO)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t rxtx, uint16_t no, uint8_t block)
{ GET_NODE(d, s, n); return pdo_install(&slots[s], d, cobid, rxtx, no, NULL); }

EXPORT uint16_t API(InstallPDO_List)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t rxtx, uint16_t no, uint8_t txtype,
                                     uint16_t timer, uint8_t use, uint32_t *entries, uint8_t block)
{
    GET_NODE(d, s, n);
    Pdo *p;
    if (use > 8) return E_ENTRY;
    if (mapbits(entries, use) > 64) return E_PDOLEN;
    uint16_t rc = pdo_install(&slots[s], d, cobid, rxtx, no, &p);
    if (rc) return rc;
    p->txtype = txtype;
    p->timer = timer;
    p->nent = use;
    memcpy(p->map, entries, use * sizeof *entries);
    return OK;
}

EXPORT uint16_t API(DynamicPDO)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t rxtx, uint8_t entry, uint32_t value, uint8_t block)
{
    GET_NODE(d, s, n);
    Node *owner;
    int k;
    uint32_t map[8] = {0};
    int cnt = 0;
    if (rxtx > 1) return E_PDOINST;
    if (entry == 0 || entry > 8) return E_ENTRY;
    Pdo *p = pdo_find(&slots[s], cobid, &owner, &k);
    if (p && (owner != d || k != rxtx)) return E_COBID;
    if (p) { memcpy(map, p->map, sizeof map); cnt = p->nent; }
    map[entry - 1] = value;
    if (entry > cnt) cnt = entry;
    if (mapbits(map, cnt) > 64) return E_PDOLEN;
    if (!p) {
        uint16_t no = 1, rc;
        while (pdo_by_no(d, rxtx, no)) no++;
        if ((rc = pdo_install(&slots[s], d, cobid, rxtx, no, &p))) return rc;
    }
    memcpy(p->map, map, sizeof map);
    p->nent = (uint8_t)cnt;
    return OK;
}

EXPORT uint16_t API(RemovePDO)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t entry, uint8_t block)
{
    GET_NODE(d, s, n);
    Node *owner;
    Pdo *p = pdo_find(&slots[s], cobid, &owner, NULL);
    if (!p || owner != d) return E_COBID;
    if (entry > 8) return E_ENTRY;
    if (entry == 0) { memset(p, 0, sizeof *p); return OK; }
    if (p->nent > entry - 1) p->nent = entry - 1;
    memset(&p->map[entry - 1], 0, (size_t)(9 - entry) * sizeof *p->map);
    return OK;
}

EXPORT uint16_t API(RemovePDO_List)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t entry, uint8_t block)
{ return API(RemovePDO)(s, n, cobid, entry, block); }

EXPORT uint16_t API(ChangePDOID)(uint8_t s, uint16_t oldid, uint16_t newid, uint8_t block)
{
    GET_PDO(p, d, k, s, oldid);
    if (newid == oldid) return OK;
    if (newid == 0 || newid > 0x7FF || pdo_find(&slots[s], newid, NULL, NULL)) return E_SETCOB;
    p->cobid = newid;
    return OK;
}

EXPORT uint16_t API(PDOUseEntry)(uint8_t s, uint16_t cobid, uint8_t entry, uint8_t block)
{
    GET_PDO(p, d, k, s, cobid);
    if (entry > 8) return E_ENTRY;
    if (mapbits(p->map, entry) > 64) return E_PDOLEN;
    p->nent = entry;
    return OK;
}

EXPORT uint16_t API(PDOTxType)(uint8_t s, uint16_t cobid, uint8_t txtype, uint8_t block)
{
    GET_PDO(p, d, k, s, cobid);
    if (k != TX) return E_PDOSET;
    p->txtype = txtype;
    return OK;
}

EXPORT uint16_t API(PDOEventTimer)(uint8_t s, uint16_t cobid, uint16_t timer, uint8_t block)
{
    GET_PDO(p, d, k, s, cobid);
    if (k != TX) return E_PDOSET;
    p->timer = timer;
    p->t0 = now_ms();
    return OK;
}

/* -- SYNC -- */

static void sync_remove(Slot *S, int i)
{
    memmove(&S->sync[i], &S->sync[i + 1], (size_t)(S->nsync - i - 1) * sizeof *S->sync);
    S->nsync--;
    memset(&S->sync[S->nsync], 0, sizeof *S->sync);
}

static void sync_expire(Slot *S)
{
    int64_t now = now_ms();
    for (int i = 0; i < S->nsync;) {
        Sync *y = &S->sync[i];
        if (y->times && now - y->t0 >= (int64_t)y->times * y->timer) sync_remove(S, i);
        else i++;
    }
}

EXPORT uint16_t API(SendSYNCMsg)(uint8_t s, uint16_t cobid, uint16_t timer, uint32_t times, uint8_t block)
{
    CHECK_SLOT(s);
    Slot *S = &slots[s];
    int i;
    sync_expire(S);
    for (i = 0; i < S->nsync && S->sync[i].cobid != cobid; i++)
        ;
    if (timer == 0) {
        if (i < S->nsync) sync_remove(S, i); /* else: one SYNC goes out, nothing to keep */
        return OK;
    }
    if (i == S->nsync) {
        if (S->nsync == NSYNC) return E_CYCFULL;
        S->nsync++;
    }
    S->sync[i].cobid = cobid;
    S->sync[i].timer = timer;
    S->sync[i].times = times;
    S->sync[i].t0 = now_ms();
    return OK;
}

EXPORT uint16_t API(GetCyclicSYNCInfo)(uint8_t s, uint16_t *cobid, uint16_t *timer, uint32_t *times, uint8_t block)
{
    CHECK_SLOT(s);
    Slot *S = &slots[s];
    sync_expire(S);
    for (int i = 0; i < NSYNC; i++) {
        int used = i < S->nsync;
        cobid[i] = used ? S->sync[i].cobid : 0;
        timer[i] = used ? S->sync[i].timer : 0;
        times[i] = used ? S->sync[i].times : 0;
    }
    return OK;
}

/* -- SYNC and EMCY COB-IDs of a node -- */

static uint16_t set_id(uint8_t s, uint8_t n, int emcy, uint16_t cobid)
{ GET_NODE(d, s, n); if (emcy) d->emcyid = cobid; else d->syncid = cobid; return OK; }

static uint16_t get_id(uint8_t s, uint8_t n, int emcy, uint16_t *cobid)
{ GET_NODE(d, s, n); *cobid = emcy ? d->emcyid : d->syncid; return OK; }

EXPORT uint16_t API(ChangeSYNCID)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t block) { return set_id(s, n, 0, cobid); }
EXPORT uint16_t API(SetSYNC_List)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t block) { return set_id(s, n, 0, cobid); }
EXPORT uint16_t API(GetSYNCID)(uint8_t s, uint8_t n, uint16_t *cobid, uint8_t block) { return get_id(s, n, 0, cobid); }
EXPORT uint16_t API(ChangeEMCYID)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t block) { return set_id(s, n, 1, cobid); }
EXPORT uint16_t API(SetEMCY_List)(uint8_t s, uint8_t n, uint16_t cobid, uint8_t block) { return set_id(s, n, 1, cobid); }
EXPORT uint16_t API(GetEMCYID)(uint8_t s, uint8_t n, uint16_t *cobid, uint8_t block) { return get_id(s, n, 1, cobid); }

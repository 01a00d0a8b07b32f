/* Stand-in for the Intersoft mada terminal driver Spanapi.dll (loaded as libSpanapi.so by SpanapiWrapper.SpanInteg).
   A terminal answers on each port named in RALLENO_TERMINALS (comma-separated, unset: "COM1"); calls without a port
   use the first. Each port's transactions and reconciliations are kept, one line each, in $TMPDIR/spanapi_<port>.txt.
   Return codes as SpanInteg's ReturnCode: 0 OK, 2 no response (no terminal on the port), 4 failed. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define API_OK 0
#define API_NO_RESPONSE 2
#define API_FAILED 4

typedef struct
{
    char kind;                                  /* 'T' transaction, 'R' reconciliation */
    int stan;
    char status[3], resp[4], pan[20], scheme[3], auth[7], rrn[24], date[9], time[7], expiry[8], start[15], end[15];
    long minor;                                 /* amount (T) or total (R) in halalas */
    int count;                                  /* R: approved transactions in the batch */
} Rec;

typedef struct
{
    const char *id, *english, *arabic, *aid;
} Scheme;

static const Scheme schemes[] =
{
    { "P1", "mada", "مدى", "A0000002281010" },
    { "VC", "VISA", "فيزا", "A0000000031010" },
    { "MC", "MasterCard", "ماستركارد", "A0000000041010" }
};

static unsigned char lang;

static void trim(const char *s, char *out, size_t n)
{
    while (*s && isspace((unsigned char)*s)) s++;
    size_t len = strlen(s);
    while (len && isspace((unsigned char)s[len - 1])) len--;
    if (len >= n) len = n - 1;
    memcpy(out, s, len);
    out[len] = 0;
}

/* The port with a terminal that matches `port` (NULL: the first), copied to out; 0 when none answers. */
static int find_port(const char *port, char *out, size_t n)
{
    const char *env = getenv("RALLENO_TERMINALS");
    char list[1024], want[256];
    trim(env ? env : "COM1", list, sizeof list);
    if (port) trim(port, want, sizeof want);
    for (char *save, *tok = strtok_r(list, ",", &save); tok; tok = strtok_r(NULL, ",", &save))
    {
        trim(tok, out, n);
        if (*out && (!port || strcasecmp(out, want) == 0)) return 1;
    }
    return 0;
}

static void file_of(const char *port, char *path, size_t n)
{
    const char *dir = getenv("TMPDIR");
    int len = snprintf(path, n, "%s/spanapi_", dir && *dir ? dir : "/tmp");
    for (const char *p = port; *p && len < (int)n - 5; p++) path[len++] = isalnum((unsigned char)*p) ? toupper((unsigned char)*p) : '_';
    strcpy(path + len, ".txt");
}

static uint64_t fnv(const char *s, uint64_t h)
{
    for (; *s; s++) h = (h ^ (unsigned char)*s) * 1099511628211ULL;
    return h;
}

static void terminal_ids(const char *port, char *tid, char *mid)
{
    uint64_t h = fnv(port, 14695981039346656037ULL);
    sprintf(tid, "%08llu", (unsigned long long)(h % 100000000ULL));
    sprintf(mid, "%015llu", (unsigned long long)(fnv("merchant", h) % 1000000000000000ULL));
}

/* Reads the port's records; returns how many, *recs malloc'ed (caller frees). */
static int load(const char *port, Rec **recs)
{
    char path[512], line[512];
    int n = 0, cap = 0;
    *recs = NULL;
    file_of(port, path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f))
    {
        char *fld[16], *p = line;
        int k = 0;
        line[strcspn(line, "\r\n")] = 0;
        while (k < 16 && (fld[k] = strsep(&p, "|")) != NULL) k++;
        if (k < 14 || (fld[0][0] != 'T' && fld[0][0] != 'R')) continue;
        if (n == cap) *recs = realloc(*recs, (cap = cap * 2 + 16) * sizeof(Rec));
        Rec *r = &(*recs)[n++];
        memset(r, 0, sizeof *r);
        r->kind = fld[0][0];
        r->stan = atoi(fld[1]);
        snprintf(r->status, sizeof r->status, "%s", fld[2]);
        snprintf(r->resp, sizeof r->resp, "%s", fld[3]);
        r->minor = atol(fld[4]);
        snprintf(r->pan, sizeof r->pan, "%s", fld[5]);
        snprintf(r->scheme, sizeof r->scheme, "%s", fld[6]);
        snprintf(r->auth, sizeof r->auth, "%s", fld[7]);
        snprintf(r->rrn, sizeof r->rrn, "%s", fld[8]);
        snprintf(r->date, sizeof r->date, "%s", fld[9]);
        snprintf(r->time, sizeof r->time, "%s", fld[10]);
        snprintf(r->expiry, sizeof r->expiry, "%s", fld[11]);
        snprintf(r->start, sizeof r->start, "%s", fld[12]);
        snprintf(r->end, sizeof r->end, "%s", fld[13]);
        r->count = k > 14 ? atoi(fld[14]) : 0;
    }
    fclose(f);
    return n;
}

static void append(const char *port, const Rec *r)
{
    char path[512];
    file_of(port, path, sizeof path);
    FILE *f = fopen(path, "a");
    if (!f) return;
    fprintf(f, "%c|%d|%s|%s|%ld|%s|%s|%s|%s|%s|%s|%s|%s|%s|%d\n", r->kind, r->stan, r->status, r->resp, r->minor, r->pan,
        r->scheme, r->auth, r->rrn, r->date, r->time, r->expiry, r->start, r->end, r->count);
    fclose(f);
}

static const Scheme *scheme_of(const char *id)
{
    for (size_t i = 0; i < sizeof schemes / sizeof *schemes; i++)
        if (strcmp(schemes[i].id, id) == 0) return &schemes[i];
    return &schemes[0];
}

/* Amount in halalas from "12" or "12.5"; -1 when it is not a positive number. */
static long parse_amount(const char *s)
{
    char a[64];
    long whole = 0, frac = 0;
    int digits = 0, fdigits = 0, dot = 0;
    trim(s ? s : "", a, sizeof a);
    for (char *p = a; *p; p++)
    {
        if (*p == '.' && !dot) dot = 1;
        else if (!isdigit((unsigned char)*p) || digits > 12) return -1;
        else if (dot) { if (fdigits < 2) frac = frac * 10 + (*p - '0'); fdigits++; }
        else { whole = whole * 10 + (*p - '0'); digits++; }
    }
    if (fdigits == 1) frac *= 10;
    long minor = whole * 100 + frac;
    return digits + fdigits > 0 && minor > 0 ? minor : -1;
}

static void now_fields(char *date, char *tim, char *stamp, int *yday, int *year)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(date, 9, "%Y%m%d", &tm);
    strftime(tim, 7, "%H%M%S", &tm);
    strftime(stamp, 15, "%Y%m%d%H%M%S", &tm);
    *yday = tm.tm_yday + 1;
    *year = tm.tm_year + 1900;
}

/* One sale on the port's terminal: the card comes from track2 when it holds a PAN, else the terminal reads one. */
static int sale(const char *port, const char *command, const char *track2, const char *amount, Rec *r)
{
    Rec *recs;
    int n = load(port, &recs), yday, year;
    char digits[20] = "", key[256];
    free(recs);
    if (!command || strcasecmp(command, "SALE") != 0) return API_FAILED;
    memset(r, 0, sizeof *r);
    r->kind = 'T';
    r->stan = n + 1;
    now_fields(r->date, r->time, r->start, &yday, &year);
    r->minor = parse_amount(amount);
    snprintf(key, sizeof key, "%s|%d|%s|%s|%s", port, r->stan, amount ? amount : "", r->start, track2 ? track2 : "");
    uint64_t h = fnv(key, 14695981039346656037ULL);
    int len = 0;
    for (const char *p = track2 ? track2 : ""; *p && *p != '=' && *p != 'D' && len < 19; p++)
        if (isdigit((unsigned char)*p)) digits[len++] = *p;
    if (len < 13)
    {
        static const char *bins[] = { "588845", "446404", "529741" };
        strcpy(digits, bins[h % 3]);
        for (len = 6; len < 15; len++) digits[len] = '0' + (fnv("pan", h + len) % 10);
        int sum = 0;
        for (int i = 0; i < 15; i++)
        {
            int d = digits[14 - i] - '0';
            if (i % 2 == 0) { d *= 2; if (d > 9) d -= 9; }
            sum += d;
        }
        digits[15] = '0' + (10 - sum % 10) % 10;
        digits[len = 16] = 0;
        strcpy(r->scheme, schemes[h % 3].id);
    }
    else
    {
        strcpy(r->scheme, digits[0] == '4' ? "VC" : digits[0] == '5' ? "MC" : "P1");
    }
    snprintf(r->pan, sizeof r->pan, "%.6s%.*s%s", digits, len - 10, "*********", digits + len - 4);
    snprintf(r->expiry, sizeof r->expiry, "%02d%02d", (year + 3) % 100, (int)(h % 12) + 1);
    snprintf(r->rrn, sizeof r->rrn, "%d%03d%.2s%06d", year % 10, yday, r->time, r->stan % 1000000);
    if (r->minor > 0)
    {
        strcpy(r->status, "00");
        strcpy(r->resp, "000");
        snprintf(r->auth, sizeof r->auth, "%06llu", (unsigned long long)(fnv("auth", h) % 1000000ULL));
    }
    else
    {
        r->minor = 0;
        strcpy(r->status, "13");
        strcpy(r->resp, "013");
    }
    char d2[9], t2[7];
    now_fields(d2, t2, r->end, &yday, &year);
    append(port, r);
    return API_OK;
}

static void put(char *dst, const char *src)
{
    if (dst) strcpy(dst, src);
}

static void mada_xml(const char *port, const Rec *r, char *xml, int *len)
{
    char tid[16], mid[32];
    const Scheme *s = scheme_of(r->scheme);
    terminal_ids(port, tid, mid);
    int n = sprintf(xml,
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<madaTransactionResult>"
        "<Performance StartDateTime=\"%s\" EndDateTime=\"%s\" />"
        "<MerchantID>%s</MerchantID><TerminalID>%s</TerminalID><Version>1.0</Version><RRN>%s</RRN>"
        "<CardScheme ID=\"%s\" Arabic=\"%s\" English=\"%s\" /><PAN>%s</PAN>"
        "<ApprovalCode Arabic=\"رمز الموافقة\" English=\"Approval Code\">%s</ApprovalCode>"
        "<EMV_Tags><ResponseCode>%s</ResponseCode><TerminalStatusCode>%s</TerminalStatusCode><KID>%s</KID></EMV_Tags>"
        "<Amounts><Amount ArabicName=\"المبلغ\" EnglishName=\"Amount\">%ld.%02ld</Amount></Amounts>"
        "<TerminalStatusCode>%s</TerminalStatusCode></madaTransactionResult>",
        r->start, r->end, mid, tid, r->rrn, s->id, s->arabic, s->english, r->pan, r->auth,
        r->resp, r->status, s->aid, r->minor / 100, r->minor % 100, r->status);
    if (len) *len = n;
}

/* Last record of the kind on the port; 0 when none. */
static int last(const char *port, char kind, Rec *out)
{
    Rec *recs;
    int n = load(port, &recs), found = 0;
    for (int i = n - 1; i >= 0 && !found; i--)
        if (recs[i].kind == kind) { *out = recs[i]; found = 1; }
    free(recs);
    return found;
}

/* Transactions of the open batch (after the last reconciliation); returns how many, *first their index. */
static int batch(Rec *recs, int n, int *first)
{
    *first = 0;
    for (int i = 0; i < n; i++)
        if (recs[i].kind == 'R') *first = i + 1;
    return n - *first;
}

int api_CheckExistanceWithCom(const char *port)
{
    char p[256];
    return find_port(port ? port : "", p, sizeof p) ? API_OK : API_NO_RESPONSE;
}

int api_CheckExistance(void)
{
    char p[256];
    return find_port(NULL, p, sizeof p) ? API_OK : API_NO_RESPONSE;
}

int api_GetTerminalParamsWithCom(const char *port, char *tid, char *rid)
{
    char p[256], t[16], m[32];
    if (!find_port(port ? port : "", p, sizeof p)) return API_NO_RESPONSE;
    terminal_ids(p, t, m);
    put(tid, t);
    put(rid, m);
    return API_OK;
}

int api_GetTerminalParams(char *tid, char *rid)
{
    char p[256];
    return find_port(NULL, p, sizeof p) ? api_GetTerminalParamsWithCom(p, tid, rid) : API_NO_RESPONSE;
}

int api_GetCardHolderName(char *chn)
{
    char p[256];
    Rec r;
    if (!find_port(NULL, p, sizeof p)) return API_NO_RESPONSE;
    if (!last(p, 'T', &r)) return API_FAILED;
    sprintf(chn, lang ? "حامل البطاقة %s" : "CARD HOLDER %s", r.pan + strlen(r.pan) - 4);
    return API_OK;
}

intptr_t api_PerformEcrTrxWithCom(const char *port, const char *command, const char *track2, const char *amount, const char *sub,
    char *card, char *rrn, char *status, char *hostError, char *auth, char *schemesOut, char *date, char *tim, char *aid,
    char *stan, char *termId)
{
    char p[256], t[16], m[32], s[8];
    Rec r;
    if (!find_port(port ? port : "", p, sizeof p)) return API_NO_RESPONSE;
    int rc = sale(p, command, track2, amount, &r);
    if (rc != API_OK) return rc;
    terminal_ids(p, t, m);
    sprintf(s, "%06d", r.stan);
    put(card, r.pan); put(rrn, r.rrn); put(status, r.status); put(hostError, r.resp); put(auth, r.auth);
    put(schemesOut, r.scheme); put(date, r.date); put(tim, r.time); put(aid, scheme_of(r.scheme)->aid); put(stan, s);
    put(termId, t);
    return API_OK;
}

intptr_t api_PerformEcrTrx(const char *command, const char *track2, const char *amount, const char *sub, char *card, char *rrn,
    char *status, char *hostError, char *auth, char *schemesOut, char *date, char *tim, char *aid, char *stan, char *termId)
{
    char p[256];
    if (!find_port(NULL, p, sizeof p)) return API_NO_RESPONSE;
    return api_PerformEcrTrxWithCom(p, command, track2, amount, sub, card, rrn, status, hostError, auth, schemesOut, date, tim,
        aid, stan, termId);
}

intptr_t api_TriggerTrxTrack2(const char *command, const char *track2, const char *amount, const char *sub)
{
    return api_PerformEcrTrx(command, track2, amount, sub, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
}

/* The listener is called once, with the transaction's status code ("00" approved). */
intptr_t api_TriggerTrxWithListener(void (*listener)(const char *), const char *command, const char *track2, const char *amount,
    const char *sub)
{
    char status[3] = "";
    intptr_t rc = api_PerformEcrTrx(command, track2, amount, sub, NULL, NULL, status, NULL, NULL, NULL, NULL, NULL, NULL, NULL,
        NULL);
    if (rc == API_OK && listener) listener(status);
    return rc;
}

intptr_t api_PerformMadaEcrTrxWithCom(const char *port, const char *command, const char *track2, const char *amount,
    const char *sub, char *xml, int *len)
{
    char p[256];
    Rec r;
    if (!find_port(port ? port : "", p, sizeof p)) return API_NO_RESPONSE;
    int rc = sale(p, command, track2, amount, &r);
    if (rc == API_OK) mada_xml(p, &r, xml, len);
    return rc;
}

intptr_t api_PerformMadaEcrTrx(const char *command, const char *track2, const char *amount, const char *sub, char *xml, int *len)
{
    char p[256];
    return find_port(NULL, p, sizeof p) ? api_PerformMadaEcrTrxWithCom(p, command, track2, amount, sub, xml, len) : API_NO_RESPONSE;
}

intptr_t api_GetMadaTransactionResultWithCom(const char *port, char *xml, int *len)
{
    char p[256];
    Rec r;
    if (!find_port(port ? port : "", p, sizeof p)) return API_NO_RESPONSE;
    if (!last(p, 'T', &r)) return API_FAILED;
    mada_xml(p, &r, xml, len);
    return API_OK;
}

intptr_t api_GetMadaTransactionResult(char *xml, int *len)
{
    char p[256];
    return find_port(NULL, p, sizeof p) ? api_GetMadaTransactionResultWithCom(p, xml, len) : API_NO_RESPONSE;
}

/* Reconciliation: totals per scheme of the approved transactions in the open batch, which it then closes. */
intptr_t api_GetMadaReconWithCom(const char *port, char *xml, int *len)
{
    char p[256], tid[16], mid[32];
    int first, yday, year;
    Rec *recs, r;
    if (!find_port(port ? port : "", p, sizeof p)) return API_NO_RESPONSE;
    int n = load(p, &recs), reconNo = 1;
    for (int i = 0; i < n; i++) reconNo += recs[i].kind == 'R';
    batch(recs, n, &first);
    memset(&r, 0, sizeof r);
    r.kind = 'R';
    r.stan = n + 1;
    strcpy(r.status, "00");
    strcpy(r.resp, "000");
    now_fields(r.date, r.time, r.start, &yday, &year);
    strcpy(r.end, r.start);
    snprintf(r.rrn, sizeof r.rrn, "%d%03d%.2s%06d", year % 10, yday, r.time, r.stan % 1000000);
    terminal_ids(p, tid, mid);
    int k = sprintf(xml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<madaReconciliationResult>"
        "<MerchantID>%s</MerchantID><TerminalID>%s</TerminalID><ReconNumber>%d</ReconNumber><STAN>%06d</STAN>"
        "<DateTime>%s</DateTime><Schemes>", mid, tid, reconNo, r.stan, r.start);
    for (size_t s = 0; s < sizeof schemes / sizeof *schemes; s++)
    {
        int count = 0;
        long total = 0;
        for (int i = first; i < n; i++)
            if (strcmp(recs[i].scheme, schemes[s].id) == 0 && strcmp(recs[i].status, "00") == 0) { count++; total += recs[i].minor; }
        k += sprintf(xml + k, "<Scheme ID=\"%s\" English=\"%s\" Arabic=\"%s\" Count=\"%d\" Total=\"%ld.%02ld\" />",
            schemes[s].id, schemes[s].english, schemes[s].arabic, count, total / 100, total % 100);
        r.count += count;
        r.minor += total;
    }
    k += sprintf(xml + k, "</Schemes><TotalCount>%d</TotalCount><TotalAmount>%ld.%02ld</TotalAmount>"
        "<EMV_Tags><TerminalStatusCode>00</TerminalStatusCode></EMV_Tags></madaReconciliationResult>",
        r.count, r.minor / 100, r.minor % 100);
    free(recs);
    append(p, &r);
    if (len) *len = k;
    return API_OK;
}

intptr_t api_GetMadaRecon(char *xml, int *len)
{
    char p[256];
    return find_port(NULL, p, sizeof p) ? api_GetMadaReconWithCom(p, xml, len) : API_NO_RESPONSE;
}

int api_GetTransactionResult(char *card, char *rrn, char *status, char *resp, char *auth, char *schemesOut, char *date, char *tim,
    char *aid, char *stan, char *expiry)
{
    char p[256], s[8];
    Rec r;
    if (!find_port(NULL, p, sizeof p)) return API_NO_RESPONSE;
    if (!last(p, 'T', &r)) return API_FAILED;
    sprintf(s, "%06d", r.stan);
    put(card, r.pan); put(rrn, r.rrn); put(status, r.status); put(resp, r.resp); put(auth, r.auth); put(schemesOut, r.scheme);
    put(date, r.date); put(tim, r.time); put(aid, scheme_of(r.scheme)->aid); put(stan, s); put(expiry, r.expiry);
    return API_OK;
}

/* Claims: the transactions of the open batch, numbered from 1. */
int api_CheckClaim(char *count)
{
    char p[256];
    int first;
    Rec *recs;
    if (!find_port(NULL, p, sizeof p)) return API_NO_RESPONSE;
    int n = load(p, &recs);
    sprintf(count, "%d", batch(recs, n, &first));
    free(recs);
    return API_OK;
}

int api_GetClaimCopyByNumber(char *card, char *rrn, char *status, char *resp, char *auth, char *schemesOut, char *date, char *tim,
    char *aid, char *stan, const char *id)
{
    char p[256], s[8];
    int first;
    Rec *recs;
    if (!find_port(NULL, p, sizeof p)) return API_NO_RESPONSE;
    int n = load(p, &recs), count = batch(recs, n, &first), k = id ? atoi(id) : 0;
    if (k < 1 || k > count)
    {
        free(recs);
        return API_FAILED;
    }
    Rec r = recs[first + k - 1];
    free(recs);
    sprintf(s, "%06d", r.stan);
    put(card, r.pan); put(rrn, r.rrn); put(status, r.status); put(resp, r.resp); put(auth, r.auth); put(schemesOut, r.scheme);
    put(date, r.date); put(tim, r.time); put(aid, scheme_of(r.scheme)->aid); put(stan, s);
    return API_OK;
}

int api_GetRecResult(char *status, char *stan)
{
    char p[256];
    Rec r;
    if (!find_port(NULL, p, sizeof p)) return API_NO_RESPONSE;
    if (!last(p, 'R', &r)) return API_FAILED;
    put(status, r.status);
    sprintf(stan, "%06d", r.stan);
    return API_OK;
}

int api_GetVersion(char *version, int *len)
{
    const char *v = "Spanapi stand-in 1.0";
    strcpy(version, v);
    if (len) *len = (int)strlen(v);
    return API_OK;
}

/* 0 English, 1 Arabic (the card holder name's wording). */
int api_SetLang(unsigned char l)
{
    if (l > 1) return API_FAILED;
    lang = l;
    return API_OK;
}

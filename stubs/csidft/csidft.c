/*
 * Stand-in for CSIDFT.DLL, the maker's native data-file library that ZENLELIX.Tools calls
 * through CSIDFT.cs (TableFileReader, CSIDFT_File). Written from those callers: only the entry
 * points of CSIDFT.cs that they reach, doing the real work for TOB1 and TOA5 files.
 *
 * - dft_open_file opens a TOB1 or a TOA5 file; dft_open_file_ex opens a data file of TOB1
 *   records without a header, whose layout a TDF gives. The TDF here is a text file holding the
 *   TOB1 header lines of its one table (array_id is not used).
 * - dft_open_app_stream takes a TOB1 header; each dft_add_stream_data hands it a whole number of
 *   records, which then stand in the stream's data in place of the ones before.
 * - Records read are formatted as TOB1 (3) or TOA5 (2), with the timestamp (option 1) and the
 *   record number (option 2). TOB1 records hold their values in the machine's byte order, FP2
 *   high byte first, as the callers read them; timestamps count from 1990-01-01.
 * - Offsets (data length, offset, seek) count bytes of the data that follows the header.
 */
#define _GNU_SOURCE
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_HANDLES 64
#define SECS_1970_TO_1990 631152000LL
#define NS_PER_SEC 1000000000LL

/* the numbers of TOB1DataType */
enum { IEEE4L, IEEE4, IEEE8, FP2, ULONG, LONG, SECNANO, BOOL, ASCII, USHORT, BOOL8, SHORT, TYPE_COUNT };
static const char *type_names[TYPE_COUNT] = { "IEEE4L", "IEEE4", "IEEE8", "FP2", "ULONG", "LONG",
                                              "SecNano", "BOOL", "ASCII", "USHORT", "BOOL8", "SHORT" };
static const int type_lengths[TYPE_COUNT] = { 4, 4, 8, 2, 4, 4, 8, 1, 0, 2, 1, 2 };

/* file types and output formats (dft_get_file_type_results, dft_output_types) */
enum { TOA5 = 2, TOB1 = 3 };
enum { OPT_TIME = 1, OPT_RECNO = 2 };

/* names, units, processes and types of the timestamp and record columns, per output format */
static const char *role_columns[2][4][3] = {
    { { "TIMESTAMP", NULL, "RECORD" }, { "TS", NULL, "RN" }, { "", NULL, "" }, { NULL, NULL, NULL } },
    { { "SECONDS", "NANOSECONDS", "RECORD" }, { "SECONDS", "NANOSECONDS", "RN" }, { "", "", "" },
      { "ULONG", "ULONG", "ULONG" } }
};

typedef struct { char *name, *units, *process; int type, len, pos; } field_t;

typedef struct { int n; char **v; char *quoted; } line_t;

typedef struct {
    int used, type, app_stream;
    char *env[8];                        /* header line 1: format, station ... table name */
    field_t *fields;                     /* value columns, without timestamp and record */
    int nfields, values_len;
    int has_time, has_nanos, has_recno;  /* has_nanos: TOB1 records hold a NANOSECONDS word */
    int reclen;                          /* bytes of one TOB1 record as stored */
    unsigned char *file, *data;          /* file holds the bytes, data the part after the header */
    long long data_len, pos;
    int have_record;                     /* the record last read or set */
    uint32_t secs, nanos, recno;
    unsigned char *values;
    unsigned char *buf;                  /* format buffer */
    size_t buf_len, buf_cap;
} dft_t;

static dft_t files[MAX_HANDLES + 1];

void dft_close_file(uint32_t csidft_handle);

static dft_t *get(uint32_t h)
{
    return h >= 1 && h <= MAX_HANDLES && files[h].used ? &files[h] : NULL;
}

/* Splits the line at *pos into comma-separated values, dropping quotes (a comma between quotes
 * stays in its value), and moves *pos past the line's LF. */
static void split_line(const unsigned char *p, long long len, long long *pos, line_t *l)
{
    long long i = *pos, end = i;
    int t = 0, quoted = 0;
    char *tok;
    while (end < len && p[end] != '\n')
        end++;
    l->n = 0;
    l->v = malloc((end - i + 1) * sizeof *l->v);
    l->quoted = calloc(end - i + 1, 1);
    tok = malloc(end - i + 1);
    for (;; i++) {
        int c = i < end ? p[i] : -1;
        if (c == '"') {
            quoted = !quoted;
            l->quoted[l->n] = 1;
        } else if (c == -1 || (c == ',' && !quoted)) {
            tok[t] = 0;
            l->v[l->n++] = strdup(tok);
            t = 0;
            if (c == -1)
                break;
        } else if (!(c == '\r' && i + 1 == end)) {
            tok[t++] = (char)c;
        }
    }
    free(tok);
    *pos = end < len ? end + 1 : end;
}

static void free_line(line_t *l)
{
    while (l->n > 0)
        free(l->v[--l->n]);
    free(l->v);
    free(l->quoted);
}

static int is_blank(const line_t *l)
{
    return l->n == 1 && !l->v[0][0] && !l->quoted[0];
}

static int parse_type(const char *s, int *len)
{
    int t;
    if (strncmp(s, "ASCII", 5) == 0 && (s[5] == '(' || s[5] == '_')) {
        *len = atoi(s + 6);
        return *len > 0 ? ASCII : -1;
    }
    for (t = 0; t < TYPE_COUNT; t++)
        if (t != ASCII && strcmp(s, type_names[t]) == 0) {
            *len = type_lengths[t];
            return t;
        }
    return -1;
}

static int load(const char *path, unsigned char **buf, long long *len)
{
    FILE *fp = fopen(path, "rb");
    *buf = NULL;
    if (!fp)
        return 0;
    fseek(fp, 0, SEEK_END);
    *len = ftell(fp);
    fseek(fp, 0, SEEK_SET);
    *buf = malloc(*len + 1);
    if (fread(*buf, 1, *len, fp) != (size_t)*len)
        *len = 0;
    fclose(fp);
    return 1;
}

/* Places the value columns in the record and sizes the record. */
static void layout(dft_t *f)
{
    int i;
    f->values_len = 0;
    for (i = 0; i < f->nfields; i++) {
        f->fields[i].pos = f->values_len;
        f->values_len += f->fields[i].len;
    }
    f->reclen = 4 * (f->has_time + f->has_nanos + f->has_recno) + f->values_len;
    f->values = calloc(f->values_len + 1, 1);
}

/* TOA5 values are numbers (IEEE4) unless quoted in the first record (ASCII, as wide as the
 * longest value in the file); a quoted NAN, INF or -INF is a number. */
static void toa5_layout(dft_t *f)
{
    long long pos = 0;
    int i, first = 1, k = f->has_time + f->has_recno;
    line_t l;
    for (i = 0; i < f->nfields; i++) {
        f->fields[i].type = IEEE4;
        f->fields[i].len = 4;
    }
    while (pos < f->data_len) {
        split_line(f->data, f->data_len, &pos, &l);
        for (i = 0; !is_blank(&l) && i < f->nfields && k + i < l.n; i++) {
            field_t *d = &f->fields[i];
            const char *v = l.v[k + i];
            if (first && l.quoted[k + i] && strcmp(v, "NAN") && strcmp(v, "INF") && strcmp(v, "-INF")) {
                d->type = ASCII;
                d->len = 1;
            }
            if (d->type == ASCII && (int)strlen(l.v[k + i]) > d->len)
                d->len = (int)strlen(l.v[k + i]);
        }
        first = first && is_blank(&l);
        free_line(&l);
    }
}

/* Reads the header at *pos: TOB1 (five lines, the last the data types) or TOA5 (four lines).
 * only_tob1 is set for a TDF and an app stream. Returns a dft_open_file_results value. */
static int open_header(uint32_t *handle, const unsigned char *p, long long len, long long *pos, int only_tob1)
{
    line_t l[5];
    int type, lines, i, k = 0, h, result = 1;
    dft_t *f;
    if (len <= 0)
        return -2;
    split_line(p, len, pos, &l[0]);
    type = strcmp(l[0].v[0], "TOB1") == 0 ? TOB1 : strcmp(l[0].v[0], "TOA5") == 0 && !only_tob1 ? TOA5 : 0;
    if (!type) {
        free_line(&l[0]);
        return -2;
    }
    lines = type == TOB1 ? 5 : 4;
    for (i = 1; i < lines; i++) {
        if (*pos >= len)
            result = -3;
        split_line(p, len, pos, &l[i]);
    }
    for (h = 1; h <= MAX_HANDLES && files[h].used; h++)
        ;
    if (result == 1 && h > MAX_HANDLES)
        result = 0;
    if (result == 1) {
        f = &files[h];
        memset(f, 0, sizeof *f);
        f->type = type;
        for (i = 0; i < 8; i++)
            f->env[i] = strdup(i < l[0].n ? l[0].v[i] : "");
        if (type == TOB1) {
            f->has_time = l[1].n > k && strcmp(l[1].v[k], "SECONDS") == 0 && (k += 1);
            f->has_nanos = f->has_time && l[1].n > k && strcmp(l[1].v[k], "NANOSECONDS") == 0 && (k += 1);
        } else {
            f->has_time = strcmp(l[1].v[0], "TIMESTAMP") == 0 && (k += 1);
        }
        f->has_recno = l[1].n > k && strcmp(l[1].v[k], "RECORD") == 0 && (k += 1);
        f->nfields = l[1].n - k;
        f->fields = calloc(f->nfields + 1, sizeof *f->fields);
        for (i = 0; i < l[1].n; i++) {
            field_t *d = i < k ? NULL : &f->fields[i - k];
            int dlen = 0, t = type == TOB1 ? (i < l[4].n ? parse_type(l[4].v[i], &dlen) : -1) : IEEE4;
            if (t < 0 || (type == TOB1 && i < k && t != ULONG))
                result = -3;
            if (d) {
                d->name = strdup(l[1].v[i]);
                d->units = strdup(i < l[2].n ? l[2].v[i] : "");
                d->process = strdup(i < l[3].n ? l[3].v[i] : "");
                d->type = t;
                d->len = dlen;
            }
        }
        f->used = 1;
        *handle = h;
    }
    for (i = 0; i < lines; i++)
        free_line(&l[i]);
    if (result != 1 && h <= MAX_HANDLES && files[h].used) {
        dft_close_file(h);
        *handle = 0;
    }
    return result;
}

static int open_any(uint32_t *handle, const char *name, const char *tdf)
{
    unsigned char *file = NULL, *def = NULL;
    long long len, def_len = 0, pos = 0;
    int result;
    *handle = 0;
    if (!name || !load(name, &file, &len) || (tdf && !load(tdf, &def, &def_len))) {
        free(file);
        return -1;
    }
    result = open_header(handle, tdf ? def : file, tdf ? def_len : len, &pos, tdf != NULL);
    if (result == 1) {
        dft_t *f = &files[*handle];
        f->file = file;
        f->data = tdf ? file : file + pos;
        f->data_len = tdf ? len : len - pos;
        if (f->type == TOA5)
            toa5_layout(f);
        layout(f);
    } else {
        free(file);
    }
    free(def);
    return result;
}

static void put(dft_t *f, const void *s, size_t n)
{
    if (f->buf_len + n > f->buf_cap) {
        f->buf_cap = (f->buf_len + n) * 2;
        f->buf = realloc(f->buf, f->buf_cap);
    }
    memcpy(f->buf + f->buf_len, s, n);
    f->buf_len += n;
}

static void put_text(dft_t *f, const char *s)
{
    put(f, s, strlen(s));
}

static void put_quoted(dft_t *f, const char *s, size_t n, int comma)
{
    if (comma)
        put(f, ",", 1);
    put(f, "\"", 1);
    put(f, s, n);
    put(f, "\"", 1);
}

static void put_time(dft_t *f, uint32_t secs, uint32_t nanos)
{
    time_t t = (time_t)(secs + SECS_1970_TO_1990);
    struct tm tm;
    char s[48];
    int n;
    gmtime_r(&t, &tm);
    n = (int)strftime(s, sizeof s, "%Y-%m-%d %H:%M:%S", &tm);
    if (nanos) {
        n += sprintf(s + n, ".%09u", nanos);
        while (s[n - 1] == '0')
            n--;
    }
    put_quoted(f, s, n, 0);
}

static int parse_time(const char *s, uint32_t *secs, uint32_t *nanos)
{
    struct tm tm;
    char frac[10] = "";
    int i;
    memset(&tm, 0, sizeof tm);
    if (sscanf(s, "%d-%d-%d %d:%d:%d.%9[0-9]", &tm.tm_year, &tm.tm_mon, &tm.tm_mday, &tm.tm_hour,
               &tm.tm_min, &tm.tm_sec, frac) < 6)
        return 0;
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    *secs = (uint32_t)(timegm(&tm) - SECS_1970_TO_1990);
    for (*nanos = 0, i = 0; i < 9; i++)
        *nanos = *nanos * 10 + (frac[i] ? frac[i] - '0' : 0);
    return 1;
}

/* FP2: high byte first; bit 15 the sign, bits 13-14 the decimal places, bits 0-12 the
 * magnitude; 0x1FFF, 0x9FFF and 0x9FFE are +INF, -INF and NAN. */
static double fp2_value(const unsigned char *v)
{
    unsigned w = (unsigned)(v[0] << 8 | v[1]), m = w & 0x1FFF, places = (w >> 13) & 3;
    double x = m;
    if (w == 0x1FFF)
        return INFINITY;
    if (w == 0x9FFF)
        return -INFINITY;
    if (w == 0x9FFE)
        return NAN;
    while (places--)
        x /= 10;
    return (w & 0x8000) && m ? -x : x;
}

static void put_number(dft_t *f, double x, int digits)
{
    char s[40];
    if (isnan(x))
        strcpy(s, "NAN");
    else if (isinf(x))
        strcpy(s, x < 0 ? "-INF" : "INF");
    else
        sprintf(s, "%.*g", digits, x);
    put_text(f, s);
}

/* one value of a record as TOA5 text */
static void put_value(dft_t *f, const field_t *d, const unsigned char *v)
{
    char s[24];
    float fl;
    double db;
    uint32_t u, u2;
    int32_t l;
    uint16_t us;
    int16_t ss;
    switch (d->type) {
    case IEEE4L:
    case IEEE4: memcpy(&fl, v, 4); put_number(f, fl, 7); return;
    case IEEE8: memcpy(&db, v, 8); put_number(f, db, 15); return;
    case FP2: put_number(f, fp2_value(v), 7); return;
    case SECNANO: memcpy(&u, v, 4); memcpy(&u2, v + 4, 4); put_time(f, u, u2); return;
    case ASCII: put_quoted(f, (const char *)v, strnlen((const char *)v, d->len), 0); return;
    case ULONG: memcpy(&u, v, 4); sprintf(s, "%u", u); break;
    case LONG: memcpy(&l, v, 4); sprintf(s, "%d", l); break;
    case USHORT: memcpy(&us, v, 2); sprintf(s, "%u", us); break;
    case SHORT: memcpy(&ss, v, 2); sprintf(s, "%d", ss); break;
    default: strcpy(s, v[0] ? "-1" : "0"); break;
    }
    put_text(f, s);
}

static int read_tob1(dft_t *f)
{
    const unsigned char *p = f->data + f->pos;
    if (f->reclen == 0 || f->data_len - f->pos < f->reclen)
        return -3;
    f->secs = f->nanos = f->recno = 0;
    if (f->has_time)
        memcpy(&f->secs, p, 4), p += 4;
    if (f->has_nanos)
        memcpy(&f->nanos, p, 4), p += 4;
    if (f->has_recno)
        memcpy(&f->recno, p, 4), p += 4;
    memcpy(f->values, p, f->values_len);
    f->pos += f->reclen;
    return 1;
}

static int read_toa5(dft_t *f)
{
    line_t l;
    int i, k = 0;
    do {
        if (f->pos >= f->data_len)
            return -3;
        split_line(f->data, f->data_len, &f->pos, &l);
    } while (is_blank(&l) && (free_line(&l), 1));
    f->secs = f->nanos = f->recno = 0;
    if (l.n < f->has_time + f->has_recno + f->nfields ||
        (f->has_time && !parse_time(l.v[k++], &f->secs, &f->nanos))) {
        free_line(&l);
        return -2;
    }
    if (f->has_recno)
        f->recno = (uint32_t)strtoul(l.v[k++], NULL, 10);
    memset(f->values, 0, f->values_len);
    for (i = 0; i < f->nfields; i++, k++) {
        field_t *d = &f->fields[i];
        float x = l.v[k][0] ? strtof(l.v[k], NULL) : NAN;
        if (d->type == ASCII)
            strncpy((char *)f->values + d->pos, l.v[k], d->len);
        else
            memcpy(f->values + d->pos, &x, 4);
    }
    free_line(&l);
    return 1;
}

int dft_open_file(uint32_t *csidft_handle, const char *file_name)
{
    return open_any(csidft_handle, file_name, NULL);
}

int dft_open_file_ex(uint32_t *csidft_handle, const char *filename, const char *tdf_filename, uint32_t array_id)
{
    (void)array_id;
    return open_any(csidft_handle, filename, tdf_filename && *tdf_filename ? tdf_filename : NULL);
}

void dft_close_file(uint32_t csidft_handle)
{
    dft_t *f = get(csidft_handle);
    int i;
    if (!f)
        return;
    for (i = 0; i < 8; i++)
        free(f->env[i]);
    for (i = 0; i < f->nfields; i++) {
        free(f->fields[i].name);
        free(f->fields[i].units);
        free(f->fields[i].process);
    }
    free(f->fields);
    free(f->file);
    free(f->values);
    free(f->buf);
    memset(f, 0, sizeof *f);
}

int dft_get_data_len_ex(uint32_t csidft_handle, int64_t *data_length)
{
    dft_t *f = get(csidft_handle);
    *data_length = f ? f->data_len : 0;
    return f != NULL;
}

int dft_get_data_offset_ex(uint32_t csidft_handle, int64_t *data_offset)
{
    dft_t *f = get(csidft_handle);
    *data_offset = f ? f->pos : 0;
    return f != NULL;
}

int dft_get_file_type(uint32_t csidft_handle)
{
    dft_t *f = get(csidft_handle);
    return f ? f->type : -2;
}

int dft_format_data_file_header(uint32_t csidft_handle, int output_format, uint32_t format_options)
{
    dft_t *f = get(csidft_handle);
    int i, line, col, comma, lines = output_format == TOB1 ? 4 : 3;
    char type[24];
    if (!f)
        return -1;
    if (output_format != TOA5 && output_format != TOB1)
        return -2;
    f->buf_len = 0;
    put_text(f, output_format == TOB1 ? "\"TOB1\"" : "\"TOA5\"");
    for (i = 1; i < 8; i++)
        put_quoted(f, f->env[i], strlen(f->env[i]), 1);
    put(f, "\r\n", 2);
    for (line = 0; line < lines; line++) {
        comma = 0;
        for (col = 0; col < 3; col++) {
            const char *s = role_columns[output_format == TOB1][line][col];
            int wanted = col < 2 ? (format_options & OPT_TIME) && f->has_time : (format_options & OPT_RECNO) && f->has_recno;
            if (s && wanted)
                put_quoted(f, s, strlen(s), comma++);
        }
        for (i = 0; i < f->nfields; i++) {
            field_t *d = &f->fields[i];
            const char *s = line == 0 ? d->name : line == 1 ? d->units : line == 2 ? d->process : type;
            if (line == 3 && d->type == ASCII)
                sprintf(type, "ASCII(%d)", d->len);
            else if (line == 3)
                strcpy(type, type_names[d->type]);
            put_quoted(f, s, strlen(s), comma++);
        }
        put(f, "\r\n", 2);
    }
    return 1;
}

int dft_format_record(uint32_t csidft_handle, int output_format, uint32_t format_options)
{
    dft_t *f = get(csidft_handle);
    int time, recno, i;
    char s[16];
    if (!f)
        return -1;
    if (output_format != TOA5 && output_format != TOB1)
        return -2;
    if (!f->have_record)
        return -3;
    time = (format_options & OPT_TIME) && f->has_time;
    recno = (format_options & OPT_RECNO) && f->has_recno;
    f->buf_len = 0;
    if (output_format == TOB1) {
        if (time) {
            put(f, &f->secs, 4);
            put(f, &f->nanos, 4);
        }
        if (recno)
            put(f, &f->recno, 4);
        put(f, f->values, f->values_len);
        return 1;
    }
    if (time)
        put_time(f, f->secs, f->nanos);
    if (recno) {
        sprintf(s, time ? ",%u" : "%u", f->recno);
        put_text(f, s);
    }
    for (i = 0; i < f->nfields; i++) {
        if (i > 0 || time || recno)
            put(f, ",", 1);
        put_value(f, &f->fields[i], f->values + f->fields[i].pos);
    }
    put(f, "\r\n", 2);
    return 1;
}

int dft_get_format_buffer(uint32_t csidft_handle, void **format_buffer, uint32_t *format_buffer_len)
{
    dft_t *f = get(csidft_handle);
    *format_buffer = f ? f->buf : NULL;
    *format_buffer_len = f ? (uint32_t)f->buf_len : 0;
    return f != NULL;
}

int dft_read_next_record(uint32_t csidft_handle, int32_t *file_mark_after_record, int32_t *remove_mark_after_record,
                         int64_t *record_time_stamp, uint32_t *record_no)
{
    dft_t *f = get(csidft_handle);
    int result = !f ? -1 : f->type == TOB1 ? read_tob1(f) : read_toa5(f);
    *file_mark_after_record = *remove_mark_after_record = 0;
    *record_time_stamp = 0;
    *record_no = 0;
    if (result == 1) {
        f->have_record = 1;
        *record_time_stamp = f->secs * NS_PER_SEC + f->nanos;
        *record_no = f->recno;
    }
    return result;
}

int dft_open_app_stream(uint32_t *csidft_handle, const char *tob1_header, uint32_t tob1_length)
{
    long long pos = 0;
    int result;
    *csidft_handle = 0;
    if (!tob1_header)
        return -1;
    result = open_header(csidft_handle, (const unsigned char *)tob1_header, tob1_length, &pos, 1);
    if (result == 1) {
        files[*csidft_handle].app_stream = 1;
        layout(&files[*csidft_handle]);
    }
    return result;
}

int dft_add_stream_data(uint32_t csidft_handle, const unsigned char *tob1_data, uint32_t tob1_length)
{
    dft_t *f = get(csidft_handle);
    if (!f)
        return -1;
    if (!f->app_stream)
        return -2;
    if (!tob1_data || tob1_length == 0 || f->reclen == 0 || tob1_length % f->reclen != 0)
        return -3;
    free(f->file);
    f->file = malloc(tob1_length);
    memcpy(f->file, tob1_data, tob1_length);
    f->data = f->file;
    f->data_len = tob1_length;
    f->pos = 0;
    return 1;
}

/* Moves to the first record that starts at or after seek_offset. */
int dft_seek_data_ex(uint32_t csidft_handle, uint64_t *seek_offset, uint64_t *actual_offset)
{
    dft_t *f = get(csidft_handle);
    long long want;
    if (!f)
        return 0;
    want = *seek_offset < (uint64_t)f->data_len ? (long long)*seek_offset : f->data_len;
    if (f->type == TOB1 && f->reclen > 0)
        want = (want + f->reclen - 1) / f->reclen * f->reclen;
    while (f->type == TOA5 && want > 0 && want < f->data_len && f->data[want - 1] != '\n')
        want++;
    f->pos = want < f->data_len ? want : f->data_len;
    *actual_offset = (uint64_t)f->pos;
    return 1;
}

/* Moves to the last record; returns 0 when there is none. */
int dft_seek_newest(uint32_t csidft_handle, uint64_t *actual_offset)
{
    dft_t *f = get(csidft_handle);
    long long p;
    if (!f)
        return 0;
    if (f->type == TOB1) {
        if (f->reclen == 0 || f->data_len < f->reclen)
            return 0;
        p = (f->data_len / f->reclen - 1) * f->reclen;
    } else {
        for (p = f->data_len; p > 0 && (f->data[p - 1] == '\n' || f->data[p - 1] == '\r'); p--)
            ;
        if (p == 0)
            return 0;
        while (p > 0 && f->data[p - 1] != '\n')
            p--;
    }
    f->pos = p;
    *actual_offset = (uint64_t)p;
    return 1;
}

/*
 * Stand-in for two Windows kernel32 functions, GetPrivateProfileString and
 * WritePrivateProfileString (ANSI), so that the INI classes run on Mono.
 * Built into libkernel32.so, which Mono loads for DllImport("kernel32").
 * Section and key names are compared without regard to case; blanks around
 * names and values are trimmed; "\" in the path is the folder separator.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

struct line
{
    int kind; /* 0 other, 1 [section], 2 key=value */
    const char *name, *value;
    size_t namelen, valuelen;
};

static const char *trim(const char *s, const char *e, size_t *len)
{
    while (s < e && isspace((unsigned char)*s))
        s++;
    while (e > s && isspace((unsigned char)e[-1]))
        e--;
    *len = e - s;
    return s;
}

static void parse(const char *s, const char *e, struct line *l)
{
    size_t n;
    const char *t = trim(s, e, &n), *mark;
    l->kind = 0;
    if (n > 0 && t[0] == '[' && (mark = memchr(t, ']', n)) != NULL)
    {
        l->kind = 1;
        l->name = trim(t + 1, mark, &l->namelen);
    }
    else if ((mark = memchr(t, '=', n)) != NULL)
    {
        l->kind = 2;
        l->name = trim(t, mark, &l->namelen);
        l->value = trim(mark + 1, t + n, &l->valuelen);
    }
}

static int same(const struct line *l, const char *name)
{
    return strlen(name) == l->namelen && strncasecmp(l->name, name, l->namelen) == 0;
}

static char *unixpath(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

/* The whole file, or NULL where it is missing. */
static char *readfile(const char *path)
{
    char *p = unixpath(path), *text = NULL;
    FILE *f = fopen(p, "rb");
    long n;
    free(p);
    if (f == NULL)
        return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = malloc(n + 1);
    text[fread(text, 1, n, f)] = '\0';
    fclose(f);
    return text;
}

/* The end of the line that starts at s: its '\n' or the terminator. */
static const char *lineend(const char *s)
{
    const char *e = strchr(s, '\n');
    return e != NULL ? e : s + strlen(s);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *path)
{
    char *text = readfile(path);
    const char *value = def != NULL ? def : "", *s, *e;
    size_t len = strlen(value);
    int in = 0;
    struct line l;
    for (s = text; s != NULL && *s; s = *e ? e + 1 : e)
    {
        e = lineend(s);
        parse(s, e, &l);
        if (l.kind == 1)
            in = same(&l, section);
        else if (l.kind == 2 && in && same(&l, key))
        {
            value = l.value;
            len = l.valuelen;
            break;
        }
    }
    if (size <= 0)
        len = 0;
    else
    {
        if (len > (size_t)size - 1)
            len = size - 1;
        memcpy(buffer, value, len);
        buffer[len] = '\0';
    }
    free(text);
    return (int)len;
}

/* Sets key=value in [section]; a NULL value removes the key, a NULL key the section. */
long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *path)
{
    char *text = readfile(path), *p = unixpath(path);
    const char *all = text != NULL ? text : "", *eol = strchr(all, '\r') ? "\r\n" : "\n";
    const char *s, *e, *at = NULL; /* key=value goes after the section's last line that isn't blank */
    int in = 0, hassection = 0, haskey = 0;
    struct line l;
    FILE *f = fopen(p, "wb");
    free(p);
    if (f == NULL)
    {
        free(text);
        return 0;
    }
    for (s = all; *s; s = *e ? e + 1 : e)
    {
        size_t n;
        e = lineend(s);
        parse(s, e, &l);
        if (l.kind == 1)
            in = same(&l, section);
        hassection |= in;
        trim(s, e, &n);
        if (in && n > 0)
            at = e;
        if (in && l.kind == 2 && key != NULL && same(&l, key))
            haskey = 1;
    }
    for (s = all; *s; s = *e ? e + 1 : e)
    {
        e = lineend(s);
        parse(s, e, &l);
        if (l.kind == 1)
            in = same(&l, section);
        if (in && key == NULL)
            continue;
        if (in && l.kind == 2 && same(&l, key))
        {
            if (value != NULL)
                fprintf(f, "%s=%s%s", key, value, eol);
            continue;
        }
        fwrite(s, 1, e - s + (*e ? 1 : 0), f);
        if (e == at && !haskey && key != NULL && value != NULL)
            fprintf(f, "%s%s=%s%s", *e ? "" : eol, key, value, eol);
    }
    if (!hassection && key != NULL && value != NULL)
    {
        if (*all && all[strlen(all) - 1] != '\n')
            fputs(eol, f);
        fprintf(f, "[%s]%s%s=%s%s", section, eol, key, value, eol);
    }
    fclose(f);
    free(text);
    return 1;
}

/*
 * Stand-in for the four INI profile functions of Windows' Kernel32.dll that src/Common/IniFile.cs
 * calls, which Mono on Linux lacks. Uninstaller.exe.config maps Kernel32.dll onto this library.
 * Mono marshals the strings as UTF-8, so every size and count here is in bytes.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef struct
{
    char *path;
    char **lines;
    int count;
} Ini;

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* A copy of the line trimmed, and a "key = value" line as "key=value". */
static char *normalized(char *text)
{
    char *equals, *copy;
    text = trim(text);
    if (text[0] == '[' || (equals = strchr(text, '=')) == NULL)
        return strdup(text);
    *equals = '\0';
    copy = malloc(strlen(text) + strlen(equals + 1) + 2);
    sprintf(copy, "%s=%s", trim(text), trim(equals + 1));
    return copy;
}

/* Reads the file into such lines, with room for two more; a missing file has none. */
static void ini_load(Ini *ini, const char *file)
{
    char buffer[4096], *p;
    FILE *f;
    int capacity = 16;
    ini->path = strdup(file);
    for (p = ini->path; *p; p++)
        if (*p == '\\')
            *p = '/';
    ini->lines = malloc(capacity * sizeof(char *));
    ini->count = 0;
    if ((f = fopen(ini->path, "r")) == NULL)
        return;
    while (fgets(buffer, sizeof buffer, f))
    {
        if (ini->count + 2 >= capacity)
            ini->lines = realloc(ini->lines, (capacity *= 2) * sizeof(char *));
        ini->lines[ini->count++] = normalized(buffer);
    }
    fclose(f);
}

static void ini_free(Ini *ini)
{
    while (ini->count > 0)
        free(ini->lines[--ini->count]);
    free(ini->lines);
    free(ini->path);
}

/* The name of a "[name]" line, copied into name, or 0 when the line is no header. */
static int header(const char *line, char *name, size_t size)
{
    const char *close = strchr(line, ']');
    char *trimmed;
    if (line[0] != '[' || close == NULL || (size_t)(close - line) > size)
        return 0;
    memmove(name, line + 1, close - line - 1);
    name[close - line - 1] = '\0';
    trimmed = trim(name);
    memmove(name, trimmed, strlen(trimmed) + 1);
    return 1;
}

/* The index of the section's first line, or -1 when the file lacks it. */
static int section_start(Ini *ini, const char *section)
{
    char name[4096];
    int i;
    for (i = 0; i < ini->count; i++)
        if (header(ini->lines[i], name, sizeof name) && strcasecmp(name, section) == 0)
            return i + 1;
    return -1;
}

static int section_end(Ini *ini, int start)
{
    char name[4096];
    while (start < ini->count && !header(ini->lines[start], name, sizeof name))
        start++;
    return start;
}

/* The value of a "key = value" line whose key matches, or NULL. */
static const char *value_of(const char *line, const char *key)
{
    const char *equals = strchr(line, '=');
    if (equals == NULL || line[0] == '[' || (size_t)(equals - line) != strlen(key) || strncasecmp(line, key, equals - line) != 0)
        return NULL;
    return equals + 1;
}

/* Copies each item with its null, then one more null; returns the count without that last one. */
static unsigned fill(char *buffer, int size, char **items, int count)
{
    int position = 0, i, length;
    for (i = 0; i < count && size >= 2; i++)
    {
        length = strlen(items[i]);
        if (length == 0)
            continue;
        if (position + length + 2 > size)
            break;
        memcpy(buffer + position, items[i], length + 1);
        position += length + 1;
    }
    if (size > 0)
        buffer[position] = '\0';
    return position;
}

int GetPrivateProfileString(const char *section, const char *key, const char *fallback, char *buffer, int size, const char *file)
{
    Ini ini;
    const char *value = NULL;
    int start, end, length;
    ini_load(&ini, file);
    start = section_start(&ini, section);
    for (end = start < 0 ? start : section_end(&ini, start); value == NULL && start < end; start++)
        value = value_of(ini.lines[start], key);
    if (value == NULL)
        value = fallback ? fallback : "";
    length = strlen(value);
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, value, length);
    buffer[length] = '\0';
    ini_free(&ini);
    return length;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    Ini ini;
    FILE *f;
    int start, end, i;
    ini_load(&ini, file);
    start = section_start(&ini, section);
    end = start < 0 ? start : section_end(&ini, start);
    for (i = start; i < end && value_of(ini.lines[i], key) == NULL; i++)
        ;
    if (i == end && value == NULL)
    {
        ini_free(&ini);
        return 1;
    }
    if (start < 0)
    {
        ini.lines[ini.count] = malloc(strlen(section) + 3);
        sprintf(ini.lines[ini.count++], "[%s]", section);
        start = end = i = ini.count;
    }
    if (i == end)
    {
        while (end > start && ini.lines[end - 1][0] == '\0')
            end--;
        memmove(ini.lines + end + 1, ini.lines + end, (ini.count++ - end) * sizeof(char *));
        ini.lines[i = end] = NULL;
    }
    free(ini.lines[i]);
    if (value != NULL)
    {
        ini.lines[i] = malloc(strlen(key) + strlen(value) + 2);
        sprintf(ini.lines[i], "%s=%s", key, value);
    }
    else
    {
        memmove(ini.lines + i, ini.lines + i + 1, (--ini.count - i) * sizeof(char *));
    }
    if ((f = fopen(ini.path, "w")) == NULL)
    {
        ini_free(&ini);
        return 0;
    }
    for (i = 0; i < ini.count; i++)
        fprintf(f, "%s\n", ini.lines[i]);
    fclose(f);
    ini_free(&ini);
    return 1;
}

unsigned GetPrivateProfileSection(const char *section, char *buffer, int size, const char *file)
{
    Ini ini;
    unsigned length = 0;
    int start;
    ini_load(&ini, file);
    if ((start = section_start(&ini, section)) >= 0)
        length = fill(buffer, size, ini.lines + start, section_end(&ini, start) - start);
    else if (size > 0)
        buffer[0] = '\0';
    ini_free(&ini);
    return length;
}

unsigned GetPrivateProfileSectionNames(char *buffer, int size, const char *file)
{
    Ini ini;
    unsigned length;
    int i, count = 0;
    ini_load(&ini, file);
    for (i = 0; i < ini.count; i++)
        if (header(ini.lines[i], ini.lines[i], strlen(ini.lines[i]) + 1))
            ini.lines[count++] = ini.lines[i];
        else
            free(ini.lines[i]);
    ini.count = count;
    length = fill(buffer, size, ini.lines, count);
    ini_free(&ini);
    return length;
}

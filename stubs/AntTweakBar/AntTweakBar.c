/*
 * A small working replacement for the native AntTweakBar library, which can't be had here, with
 * only the functions that src/AntTweakbar.cs calls. It draws no pixels: TwDraw and TwRefreshBar
 * read every variable's value through its get callback, and input acts on the values read last.
 *
 * Layout, as input sees it: a bar covers its rectangle (position, size); under a 20-pixel title its
 * rows lie 16 pixels each, in the order added. A left press on a button row calls the button's
 * callback and on a bool row hands on the flipped value; the wheel changes an int or double row by
 * the change in its position times the row's step (1 without one); a key on a string row appends a
 * printable character or, for backspace, drops the last one. Changes go through set callbacks.
 */
#include <stdlib.h>
#include <string.h>

enum { TYPE_BOOL32 = 4, TYPE_INT32 = 10, TYPE_DOUBLE = 13, TYPE_CDSTRING = 17, TYPE_BUTTON = -1, TYPE_SEPARATOR = -2 };
enum { FIRST_ENUM_TYPE = 0x100, PARAM_INT32 = 0, PARAM_CSTRING = 3 };
enum { MOUSE_PRESSED = 1, MOUSE_LEFT = 1, KEY_BACKSPACE = 8 };
enum { TITLE_HEIGHT = 20, ROW_HEIGHT = 16 };

typedef void (*GetCallback)(void *value, void *clientData);
typedef void (*SetCallback)(const void *value, void *clientData);
typedef void (*ButtonCallback)(void *clientData);

typedef struct {
    char *name, *def;
    int type;
    GetCallback get;
    SetCallback set;
    ButtonCallback button;
    void *clientData;
    union { int i; double d[4]; float f[4]; char *s; } value;
} Row;

typedef struct {
    char *label, *text;
    int color[3], alpha, position[2], size[2], iconified;
    Row *rows;
    int rowCount;
} Bar;

static Bar **bars;
static int barCount, windowSize[2], mouse[2], wheel, enumCount;

static char *copy(const char *s) { return strdup(s ? s : ""); }

int TwInit(int graphAPI, void *device) { return 1; }

void *TwNewBar(const char *name)
{
    Bar *bar = calloc(1, sizeof *bar);
    bar->label = copy(name);
    bar->text = copy("dark");
    bar->color[0] = bar->color[1] = bar->color[2] = 32;
    bar->alpha = 160;
    bar->position[0] = bar->position[1] = 16;
    bar->size[0] = 200;
    bar->size[1] = 320;
    bars = realloc(bars, (barCount + 1) * sizeof *bars);
    bars[barCount++] = bar;
    return bar;
}

static void freeRow(Row *row)
{
    free(row->name);
    free(row->def);
    if (row->type == TYPE_CDSTRING) free(row->value.s);
}

int TwDeleteBar(Bar *bar)
{
    for (int i = 0; i < barCount; i++) {
        if (bars[i] != bar) continue;
        for (int r = 0; r < bar->rowCount; r++) freeRow(&bar->rows[r]);
        free(bar->rows);
        free(bar->label);
        free(bar->text);
        free(bar);
        memmove(&bars[i], &bars[i + 1], (barCount - i - 1) * sizeof *bars);
        barCount--;
        return 1;
    }
    return 0;
}

/* Deletes every bar and forgets the window, cursor and wheel. */
int TwTerminate(void)
{
    while (barCount > 0) TwDeleteBar(bars[0]);
    windowSize[0] = windowSize[1] = mouse[0] = mouse[1] = wheel = 0;
    return 1;
}

static int *intParam(Bar *bar, const char *name, unsigned *count)
{
    *count = 1;
    if (!strcmp(name, "alpha")) return &bar->alpha;
    if (!strcmp(name, "iconified")) return &bar->iconified;
    *count = 2;
    if (!strcmp(name, "position")) return bar->position;
    if (!strcmp(name, "size")) return bar->size;
    *count = 3;
    return strcmp(name, "color") ? NULL : bar->color;
}

static char **stringParam(Bar *bar, const char *name)
{
    if (!strcmp(name, "label")) return &bar->label;
    return strcmp(name, "text") ? NULL : &bar->text;
}

/* Parameters of a bar (no variable name): label and text are strings; the rest are ints. */
int TwSetParam(Bar *bar, const char *varName, const char *paramName, int type, unsigned count, const void *values)
{
    unsigned n;
    int *ints;
    char **string;
    if (!bar || varName) return 0;
    ints = intParam(bar, paramName, &n);
    string = stringParam(bar, paramName);
    if (type == PARAM_INT32 && ints) {
        memcpy(ints, values, (count < n ? count : n) * sizeof(int));
        return 1;
    }
    if (type == PARAM_CSTRING && string) {
        free(*string);
        *string = copy(values);
        return 1;
    }
    return 0;
}

int TwGetParam(Bar *bar, const char *varName, const char *paramName, int type, unsigned maxCount, void *values)
{
    unsigned n;
    int *ints;
    char **string;
    if (!bar || varName || maxCount == 0) return 0;
    ints = intParam(bar, paramName, &n);
    string = stringParam(bar, paramName);
    if (type == PARAM_INT32 && ints) {
        memcpy(values, ints, (maxCount < n ? maxCount : n) * sizeof(int));
        return n;
    }
    if (type == PARAM_CSTRING && string) {
        strncpy(values, *string, maxCount - 1);
        ((char *)values)[maxCount - 1] = 0;
        return 1;
    }
    return 0;
}

static Row *addRow(Bar *bar, const char *name, int type, const char *def)
{
    bar->rows = realloc(bar->rows, (bar->rowCount + 1) * sizeof *bar->rows);
    Row *row = &bar->rows[bar->rowCount++];
    memset(row, 0, sizeof *row);
    row->name = copy(name);
    row->def = copy(def);
    row->type = type;
    return row;
}

int TwAddVarCB(Bar *bar, const char *name, int type, SetCallback set, GetCallback get, void *clientData, const char *def)
{
    Row *row = addRow(bar, name, type, def);
    row->set = set;
    row->get = get;
    row->clientData = clientData;
    return 1;
}

int TwAddButton(Bar *bar, const char *name, ButtonCallback callback, void *clientData, const char *def)
{
    Row *row = addRow(bar, name, TYPE_BUTTON, def);
    row->button = callback;
    row->clientData = clientData;
    return 1;
}

int TwAddSeparator(Bar *bar, const char *name, const char *def)
{
    addRow(bar, name, TYPE_SEPARATOR, def);
    return 1;
}

int TwRemoveVar(Bar *bar, const char *name)
{
    for (int i = 0; i < bar->rowCount; i++) {
        if (strcmp(bar->rows[i].name, name)) continue;
        freeRow(&bar->rows[i]);
        memmove(&bar->rows[i], &bar->rows[i + 1], (bar->rowCount - i - 1) * sizeof *bar->rows);
        bar->rowCount--;
        return 1;
    }
    return 0;
}

/* Each enum is a type of its own; its values are 32-bit ints. */
int TwDefineEnumFromString(const char *name, const char *enumString)
{
    return FIRST_ENUM_TYPE + enumCount++;
}

void *TwCopyCDStringToLibrary(char **destination, const char *source)
{
    free(*destination);
    *destination = source ? strdup(source) : NULL;
    return *destination;
}

static void readBar(Bar *bar)
{
    for (int i = 0; i < bar->rowCount; i++)
        if (bar->rows[i].get) bar->rows[i].get(&bar->rows[i].value, bar->rows[i].clientData);
}

void *TwRefreshBar(Bar *bar)
{
    readBar(bar);
    return bar;
}

int TwDraw(void)
{
    for (int i = 0; i < barCount; i++) readBar(bars[i]);
    return 1;
}

int TwWindowSize(int width, int height)
{
    windowSize[0] = width;
    windowSize[1] = height;
    return 1;
}

/* The row under the cursor in the topmost bar that covers it, if any. */
static Row *rowUnderCursor(void)
{
    for (int i = barCount - 1; i >= 0; i--) {
        Bar *bar = bars[i];
        int x = mouse[0] - bar->position[0], y = mouse[1] - bar->position[1];
        if (x < 0 || y < 0 || x >= bar->size[0] || y >= bar->size[1]) continue;
        if (y < TITLE_HEIGHT || (y - TITLE_HEIGHT) / ROW_HEIGHT >= bar->rowCount) return NULL;
        return &bar->rows[(y - TITLE_HEIGHT) / ROW_HEIGHT];
    }
    return NULL;
}

int TwMouseMotion(int x, int y)
{
    mouse[0] = x;
    mouse[1] = y;
    return rowUnderCursor() != NULL;
}

int TwMouseButton(int action, int button)
{
    Row *row = rowUnderCursor();
    if (action != MOUSE_PRESSED || button != MOUSE_LEFT || !row) return 0;
    if (row->type == TYPE_BUTTON && row->button) {
        row->button(row->clientData);
        return 1;
    }
    if (row->type == TYPE_BOOL32) {
        row->value.i = !row->value.i;
        row->set(&row->value, row->clientData);
        return 1;
    }
    return 0;
}

/* pos is the wheel's absolute position. */
int TwMouseWheel(int pos)
{
    Row *row = rowUnderCursor();
    int change = pos - wheel;
    const char *step;
    wheel = pos;
    if (!row || change == 0 || (row->type != TYPE_INT32 && row->type != TYPE_DOUBLE)) return 0;
    step = strstr(row->def, "step=");
    if (row->type == TYPE_INT32)
        row->value.i += (int)(change * (step ? atof(step + 5) : 1));
    else
        row->value.d[0] += change * (step ? atof(step + 5) : 1);
    row->set(&row->value, row->clientData);
    return 1;
}

int TwKeyPressed(int key, int modifiers)
{
    Row *row = rowUnderCursor();
    char *text;
    size_t length;
    if (!row || row->type != TYPE_CDSTRING || (key != KEY_BACKSPACE && (key < 32 || key > 126))) return 0;
    text = copy(row->value.s);
    length = strlen(text);
    if (key == KEY_BACKSPACE) {
        if (length > 0) text[length - 1] = 0;
    } else {
        text = realloc(text, length + 2);
        text[length] = (char)key;
        text[length + 1] = 0;
    }
    free(row->value.s);
    row->value.s = text;
    row->set(&row->value.s, row->clientData);
    return 1;
}

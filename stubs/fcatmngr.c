/* Stand-in for the host program's native catalogue manager (libFCatMngr.so), not the real one.
   It reads catalogue files with libxml2 (format in README.md) and answers the calls that
   src/NativeMethods.cs declares. gMXTOpenFCat is the host's own call: the example and the tests
   use it. A node handle is a catalogue's serial number and the node's index in it, so a handle of
   a closed catalogue finds nothing instead of freed memory. */
#include <libxml/parser.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { Ok, InvalidHandle, NoAttr, NoNode, FileError };
enum { MostFCat = 1, FBlock, Instance, Function, NodeTypeCount = 8 };
enum { NodeType, Id = 3, FCatAbsPath = 5, FunctionId = 13, FBlockInstanceFirstRead, AttrCount };

static const char *sTypes[NodeTypeCount] = { "Undefined", "MostFCat", "FBlock", "Instance", "Function",
    "Operation", "Param", "EnumValue" };
static const char *sAttrs[AttrCount] = { "NodeType", "ParamType", "Name", "Id", "Description", "FCatAbsPath",
    "SequenceEnumName", "ParamAddressSym", "BitDescFalse", "BitDescTrue", "FunctionType", "OpType",
    "ParamIsDescriptionParam", "FunctionId", "FBlockInstanceFirstRead" };

typedef struct Cat { struct Cat *next; char *path; unsigned short channel; uint32_t serial; xmlDocPtr doc;
    xmlNodePtr *nodes; uint32_t count; } Cat;
typedef struct Mngr { struct Mngr *next; char *module; Cat *cats; } Mngr;

static Mngr *sMngrs;
static uint32_t sSerial;

/* The shared manager is the one of the empty module name; managers live as long as the process. */
uint64_t gMXIFCatMngrModule(const char *module)
{
    Mngr *m;
    for (m = sMngrs; m; m = m->next)
        if (!strcmp(m->module, module ? module : ""))
            return (uintptr_t)m;
    m = calloc(1, sizeof *m);
    m->module = strdup(module ? module : "");
    m->next = sMngrs;
    sMngrs = m;
    return (uintptr_t)m;
}

uint64_t gMXIFCatMngr(void)
{
    return gMXIFCatMngrModule("");
}

static int typeOf(xmlNodePtr n)
{
    int type;
    for (type = NodeTypeCount - 1; type > 0 && xmlStrcmp(n->name, BAD_CAST sTypes[type]); type--);
    return type;
}

static int isType(xmlNodePtr n, int type)
{
    return n->type == XML_ELEMENT_NODE && type > 0 && type < NodeTypeCount && typeOf(n) == type;
}

static void number(Cat *c, xmlNodePtr n)
{
    for (; n; n = n->next)
        if (n->type == XML_ELEMENT_NODE)
        {
            c->nodes = realloc(c->nodes, (c->count + 1) * sizeof *c->nodes);
            n->_private = (void *)(uintptr_t)c->count;
            c->nodes[c->count++] = n;
            number(c, n->children);
        }
}

int gMXTOpenFCat(const char *module, const char *path, unsigned short channel)
{
    char *abs = realpath(path, NULL);
    xmlDocPtr doc = abs ? xmlReadFile(abs, NULL, XML_PARSE_NONET) : NULL;
    xmlNodePtr root = doc ? xmlDocGetRootElement(doc) : NULL;
    Cat *c, **end;
    if (!root || typeOf(root) != MostFCat)
    {
        xmlFreeDoc(doc);
        free(abs);
        return FileError;
    }
    c = calloc(1, sizeof *c);
    c->path = abs;
    c->channel = channel;
    c->serial = ++sSerial;
    c->doc = doc;
    number(c, root);
    for (end = &((Mngr *)(uintptr_t)gMXIFCatMngrModule(module))->cats; *end; end = &(*end)->next);
    *end = c;
    return Ok;
}

void gMXTCloseFCat(uint64_t mngr, const char *path, unsigned short channel)
{
    char *abs = realpath(path, NULL);
    Cat **p = &((Mngr *)(uintptr_t)mngr)->cats, *c;
    while ((c = *p))
        if (c->channel == channel && !strcmp(c->path, abs ? abs : path))
        {
            *p = c->next;
            xmlFreeDoc(c->doc);
            free(c->nodes);
            free(c->path);
            free(c);
        }
        else
            p = &c->next;
    free(abs);
}

static xmlNodePtr nodeOf(uint64_t handle, Cat **cat)
{
    Mngr *m;
    Cat *c;
    for (m = sMngrs; m; m = m->next)
        for (c = m->cats; c; c = c->next)
            if (c->serial == handle >> 32 && (uint32_t)handle < c->count)
            {
                *cat = c;
                return c->nodes[(uint32_t)handle];
            }
    return NULL;
}

static uint64_t handleOf(Cat *c, xmlNodePtr n)
{
    return (uint64_t)c->serial << 32 | (uintptr_t)n->_private;
}

int gMXTGetFCat(uint64_t mngr, int index, uint64_t *node)
{
    Cat *c;
    for (c = ((Mngr *)(uintptr_t)mngr)->cats; c && index > 0; c = c->next, index--);
    if (!c || index < 0)
        return NoNode;
    *node = handleOf(c, c->nodes[0]);
    return Ok;
}

int gMXTGetSubNodeAt(uint64_t node, int type, int index, uint64_t *subNode)
{
    Cat *c;
    xmlNodePtr n = nodeOf(node, &c);
    if (!n)
        return InvalidHandle;
    for (n = n->children; n; n = n->next)
        if (isType(n, type) && index-- == 0)
        {
            *subNode = handleOf(c, n);
            return Ok;
        }
    return NoNode;
}

int gMXTGetAttrString(uint64_t node, int attr, const char **value)
{
    Cat *c;
    xmlNodePtr n = nodeOf(node, &c);
    xmlAttrPtr a;
    if (!n)
        return InvalidHandle;
    if (attr == FCatAbsPath)
        *value = c->path;
    else if (attr < 0 || attr >= AttrCount || !(a = xmlHasProp(n, BAD_CAST sAttrs[attr])))
        return NoAttr;
    else
        *value = a->children ? (const char *)a->children->content : "";
    return Ok;
}

int gMXTGetAttrInt(uint64_t node, int attr, int *value)
{
    Cat *c;
    xmlNodePtr n = nodeOf(node, &c);
    const char *text;
    char *end;
    if (!n)
        return InvalidHandle;
    if (attr == NodeType)
    {
        *value = typeOf(n);
        return Ok;
    }
    if (attr == FunctionId && typeOf(n) != Function)
        return NoAttr;
    if (gMXTGetAttrString(node, attr == FunctionId ? Id : attr, &text) != Ok)
        return NoAttr;
    *value = (int)strtoll(text, &end, strncasecmp(text, "0x", 2) ? 10 : 16);
    return *end || end == text ? NoAttr : Ok;
}

int gMXTGetAttrNode(uint64_t node, int attr, uint64_t *value)
{
    Cat *c;
    xmlNodePtr n = nodeOf(node, &c);
    if (!n)
        return InvalidHandle;
    if (attr != FBlockInstanceFirstRead || typeOf(n) != FBlock)
        return NoAttr;
    return gMXTGetSubNodeAt(node, Instance, 0, value);
}

int gMXTGetSubNode(uint64_t node, int type, int attr, unsigned value, uint64_t *subNode)
{
    Cat *c;
    xmlNodePtr n = nodeOf(node, &c);
    int v;
    if (!n)
        return InvalidHandle;
    for (n = n->children; n; n = n->next)
        if (isType(n, type) && gMXTGetAttrInt(handleOf(c, n), attr, &v) == Ok && (unsigned)v == value)
        {
            *subNode = handleOf(c, n);
            return Ok;
        }
    return NoNode;
}

/*
 * Stand-in for the Windows hid.dll: the eight functions that Zalvazo/Hid/HidApiDeclarations.cs
 * declares, working on a simulated device (these machines have no Windows and no game controller).
 * Mono loads it for "hid.dll" through the <dllmap> in Zalvazo.dll.config.
 *
 * A simulated device is a text file "NAME.device" in the folder that $SIMULATED_DEVICES names; its
 * path is the device's link name. PriveRio.SafeNativeMethods.CreateFile opens it, so the handle
 * given to HidD_GetPreparsedData is the open file (under Mono a file handle is its descriptor).
 * One directive per line, '#' starts a comment, numbers are decimal or 0x hex:
 *
 *   balias GUID                             device type (a seed's Guid); read by PriveRio
 *   alias GUID                              this device; read by PriveRio
 *   button PAGE FIRST LAST                  buttons PAGE:FIRST..PAGE:LAST, one bit each
 *   value PAGE USAGE MIN MAX BITS [null]    one value of BITS bits, logical MIN..MAX; "null": a
 *                                           value outside MIN..MAX means no position (HasNull),
 *                                           e.g. a hat switch: value 1 0x39 0 7 4 null
 *   input                                   end of the description; raw input reports follow
 *
 * Input report layout (as Windows hands it to ReadFile callers): byte 0 is the report id, always 0;
 * then the fields of the button and value lines in file order, packed from bit 0 of byte 1 upwards,
 * least significant bit first; the last byte is padded with zero bits. A run sends a report by
 * appending its bytes to the device file (after the "input" line); the reader reads them from the
 * handle. All controls are input controls of one top-level collection (Generic Desktop, Joystick).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <stddef.h>

typedef int32_t NTSTATUS;
typedef unsigned char BOOLEAN;

#define HIDP_STATUS_SUCCESS                 ((NTSTATUS)0x00110000)
#define HIDP_STATUS_INVALID_PREPARSED_DATA  ((NTSTATUS)0xC0110001)
#define HIDP_STATUS_INVALID_REPORT_TYPE     ((NTSTATUS)0xC0110002)
#define HIDP_STATUS_INVALID_REPORT_LENGTH   ((NTSTATUS)0xC0110003)
#define HIDP_STATUS_USAGE_NOT_FOUND         ((NTSTATUS)0xC0110004)
#define HIDP_STATUS_BUFFER_TOO_SMALL        ((NTSTATUS)0xC0110007)
#define HIDP_STATUS_INCOMPATIBLE_REPORT_ID  ((NTSTATUS)0xC011000A)

enum { HidP_Input = 0, HidP_Output = 1, HidP_Feature = 2 };

/* The layouts of hidpi.h (HidApiDeclarations.cs mirrors them). */
typedef union {
    struct { uint16_t UsageMin, UsageMax, StringMin, StringMax, DesignatorMin, DesignatorMax, DataIndexMin, DataIndexMax; } Range;
    struct { uint16_t Usage, Reserved1, StringIndex, Reserved2, DesignatorIndex, Reserved3, DataIndex, Reserved4; } NotRange;
} CAPS_UNION;

typedef struct {
    uint16_t UsagePage; uint8_t ReportID; uint8_t IsAlias;
    uint16_t BitField; uint16_t LinkCollection; uint16_t LinkUsage; uint16_t LinkUsagePage;
    uint8_t IsRange, IsStringRange, IsDesignatorRange, IsAbsolute;
    uint32_t Reserved[10];
    CAPS_UNION u;
} HIDP_BUTTON_CAPS;

typedef struct {
    uint16_t UsagePage; uint8_t ReportID; uint8_t IsAlias;
    uint16_t BitField; uint16_t LinkCollection; uint16_t LinkUsage; uint16_t LinkUsagePage;
    uint8_t IsRange, IsStringRange, IsDesignatorRange, IsAbsolute;
    uint8_t HasNull; uint8_t Reserved; uint16_t BitSize; uint16_t ReportCount; uint16_t Reserved2[5];
    uint32_t UnitsExp; uint32_t Units;
    int32_t LogicalMin, LogicalMax, PhysicalMin, PhysicalMax;
    CAPS_UNION u;
} HIDP_VALUE_CAPS;

typedef struct {
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t NumberLinkCollectionNodes, NumberInputButtonCaps, NumberInputValueCaps, NumberInputDataIndices,
             NumberOutputButtonCaps, NumberOutputValueCaps, NumberOutputDataIndices,
             NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
} HIDP_CAPS;

_Static_assert(sizeof(HIDP_BUTTON_CAPS) == 72 && offsetof(HIDP_BUTTON_CAPS, u) == 56, "button caps layout");
_Static_assert(sizeof(HIDP_VALUE_CAPS) == 72 && offsetof(HIDP_VALUE_CAPS, UnitsExp) == 32, "value caps layout");
_Static_assert(sizeof(HIDP_CAPS) == 64, "caps layout");

#define MAX_CAPS 64
#define SIGNATURE 0x50646948u /* "HidP" */

/* What HidD_GetPreparsedData hands out: the caps, and where each cap's field starts in a report. */
typedef struct {
    uint32_t signature;
    HIDP_CAPS caps;
    HIDP_BUTTON_CAPS buttons[MAX_CAPS];
    unsigned buttonBit[MAX_CAPS];
    HIDP_VALUE_CAPS values[MAX_CAPS];
    unsigned valueBit[MAX_CAPS];
} PREPARSED;

static PREPARSED *valid(void *preparsed)
{
    PREPARSED *p = preparsed;
    return (p != NULL && p->signature == SIGNATURE) ? p : NULL;
}

/* Reads numbers of a directive; returns how many were read. */
static int numbers(char **rest, long *out, int max)
{
    int n = 0;
    char *tok, *end;
    while (n < max && (tok = strtok_r(NULL, " \t\r", rest)) != NULL) {
        out[n] = strtol(tok, &end, 0);
        if (*end != '\0') return -1;
        n++;
    }
    return n;
}

/* Parses one line into p; returns 1 on a good line, 0 at "input", -1 on an error. */
static int parse_line(PREPARSED *p, char *line, unsigned *bit)
{
    char *rest, *word, *hash = strchr(line, '#');
    long n[5];
    if (hash) *hash = '\0';
    word = strtok_r(line, " \t\r", &rest);
    if (word == NULL || strcmp(word, "balias") == 0 || strcmp(word, "alias") == 0) return 1;
    if (strcmp(word, "input") == 0) return 0;
    uint16_t dataIndex = p->caps.NumberInputDataIndices;
    if (strcmp(word, "button") == 0) {
        if (p->caps.NumberInputButtonCaps == MAX_CAPS || numbers(&rest, n, 3) != 3 || strtok_r(NULL, " \t\r", &rest)
            || n[0] < 1 || n[0] > 0xFFFF || n[1] < 1 || n[1] > n[2] || n[2] > 0xFFFF) return -1;
        HIDP_BUTTON_CAPS *b = &p->buttons[p->caps.NumberInputButtonCaps];
        p->buttonBit[p->caps.NumberInputButtonCaps++] = *bit;
        b->UsagePage = (uint16_t)n[0];
        b->BitField = 0x02; /* Data, Variable, Absolute */
        b->LinkUsage = p->caps.Usage;
        b->LinkUsagePage = p->caps.UsagePage;
        b->IsAbsolute = 1;
        b->IsRange = n[1] != n[2];
        if (b->IsRange) {
            b->u.Range.UsageMin = (uint16_t)n[1];
            b->u.Range.UsageMax = (uint16_t)n[2];
            b->u.Range.DataIndexMin = dataIndex;
            b->u.Range.DataIndexMax = (uint16_t)(dataIndex + n[2] - n[1]);
        } else {
            b->u.NotRange.Usage = (uint16_t)n[1];
            b->u.NotRange.DataIndex = dataIndex;
        }
        p->caps.NumberInputDataIndices += (uint16_t)(n[2] - n[1] + 1);
        *bit += (unsigned)(n[2] - n[1] + 1);
        return 1;
    }
    if (strcmp(word, "value") == 0) {
        char *flag;
        if (p->caps.NumberInputValueCaps == MAX_CAPS || numbers(&rest, n, 5) != 5
            || n[0] < 1 || n[0] > 0xFFFF || n[1] < 1 || n[1] > 0xFFFF || n[4] < 1 || n[4] > 32) return -1;
        flag = strtok_r(NULL, " \t\r", &rest);
        if ((flag && strcmp(flag, "null") != 0) || strtok_r(NULL, " \t\r", &rest)) return -1;
        HIDP_VALUE_CAPS *v = &p->values[p->caps.NumberInputValueCaps];
        p->valueBit[p->caps.NumberInputValueCaps++] = *bit;
        v->UsagePage = (uint16_t)n[0];
        v->HasNull = flag != NULL;
        v->BitField = v->HasNull ? 0x42 : 0x02; /* Data, Variable, Absolute, Null state */
        v->LinkUsage = p->caps.Usage;
        v->LinkUsagePage = p->caps.UsagePage;
        v->IsAbsolute = 1;
        v->BitSize = (uint16_t)n[4];
        v->ReportCount = 1;
        v->LogicalMin = (int32_t)n[2];
        v->LogicalMax = (int32_t)n[3];
        v->u.NotRange.Usage = (uint16_t)n[1];
        v->u.NotRange.DataIndex = dataIndex;
        p->caps.NumberInputDataIndices++;
        *bit += (unsigned)n[4];
        return 1;
    }
    return -1;
}

/* Reads the description at the start of the open file, without moving its offset. */
static PREPARSED *parse(int fd)
{
    PREPARSED *p = calloc(1, sizeof(PREPARSED));
    char *text = NULL, *line, *nl;
    size_t size = 0, used = 0, start = 0;
    unsigned bit = 0;
    int state = 1, ok;
    if (p == NULL) return NULL;
    p->caps.UsagePage = 0x01; /* Generic Desktop */
    p->caps.Usage = 0x04;     /* Joystick */
    p->caps.NumberLinkCollectionNodes = 1;
    while (state == 1) {
        if (used + 4096 + 1 > size) {
            char *bigger = realloc(text, size = used + 8192);
            if (bigger == NULL) break;
            text = bigger;
        }
        ssize_t got = pread(fd, text + used, 4096, (off_t)used);
        if (got < 0) break;
        used += (size_t)got;
        text[used] = '\0';
        while (state == 1 && (nl = memchr(text + start, '\n', used - start)) != NULL) {
            *nl = '\0';
            line = text + start;
            start = (size_t)(nl - text) + 1;
            state = parse_line(p, line, &bit);
        }
        if (state == 1 && got == 0)  /* end of file: the last line may lack a newline */
            state = (start < used && parse_line(p, text + start, &bit) < 0) ? -1 : 0;
    }
    ok = state == 0 && bit <= 8 * 0xFFFE;
    free(text);
    if (!ok) { free(p); return NULL; }
    p->caps.InputReportByteLength = (uint16_t)(1 + (bit + 7) / 8);
    p->signature = SIGNATURE;
    return p;
}

BOOLEAN HidD_GetPreparsedData(intptr_t HidDeviceObject, void **PreparsedData)
{
    PREPARSED *p;
    if (HidDeviceObject < 0 || PreparsedData == NULL) return 0;
    p = parse((int)HidDeviceObject);
    if (p == NULL) return 0;
    *PreparsedData = p;
    return 1;
}

BOOLEAN HidD_FreePreparsedData(void *PreparsedData)
{
    PREPARSED *p = valid(PreparsedData);
    if (p == NULL) return 0;
    p->signature = 0;
    free(p);
    return 1;
}

NTSTATUS HidP_GetCaps(void *PreparsedData, HIDP_CAPS *Capabilities)
{
    PREPARSED *p = valid(PreparsedData);
    if (p == NULL) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    *Capabilities = p->caps;
    return HIDP_STATUS_SUCCESS;
}

/* Zero for UsagePage, LinkCollection or Usage matches any. Only input reports have controls. */
static int cap_matches(int32_t reportType, uint16_t page, uint16_t link, uint16_t usage,
                       uint16_t capPage, uint16_t capLink, uint16_t first, uint16_t last)
{
    return reportType == HidP_Input && (page == 0 || page == capPage) && (link == 0 || link == capLink)
        && (usage == 0 || (usage >= first && usage <= last));
}

NTSTATUS HidP_GetSpecificButtonCaps(int32_t ReportType, uint16_t UsagePage, uint16_t LinkCollection, uint16_t Usage,
                                    HIDP_BUTTON_CAPS *ButtonCaps, uint16_t *ButtonCapsLength, void *PreparsedData)
{
    PREPARSED *p = valid(PreparsedData);
    unsigned found = 0, copied = 0;
    if (p == NULL) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    if (ReportType < HidP_Input || ReportType > HidP_Feature) return HIDP_STATUS_INVALID_REPORT_TYPE;
    for (unsigned i = 0; i < p->caps.NumberInputButtonCaps; i++) {
        HIDP_BUTTON_CAPS *b = &p->buttons[i];
        if (!cap_matches(ReportType, UsagePage, LinkCollection, Usage, b->UsagePage, b->LinkCollection,
                         b->u.Range.UsageMin, b->IsRange ? b->u.Range.UsageMax : b->u.Range.UsageMin)) continue;
        found++;
        if (copied < *ButtonCapsLength) ButtonCaps[copied++] = *b;
    }
    *ButtonCapsLength = (uint16_t)copied;
    if (found == 0) return HIDP_STATUS_USAGE_NOT_FOUND;
    return found > copied ? HIDP_STATUS_BUFFER_TOO_SMALL : HIDP_STATUS_SUCCESS;
}

NTSTATUS HidP_GetSpecificValueCaps(int32_t ReportType, uint16_t UsagePage, uint16_t LinkCollection, uint16_t Usage,
                                   HIDP_VALUE_CAPS *ValueCaps, uint16_t *ValueCapsLength, void *PreparsedData)
{
    PREPARSED *p = valid(PreparsedData);
    unsigned found = 0, copied = 0;
    if (p == NULL) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    if (ReportType < HidP_Input || ReportType > HidP_Feature) return HIDP_STATUS_INVALID_REPORT_TYPE;
    for (unsigned i = 0; i < p->caps.NumberInputValueCaps; i++) {
        HIDP_VALUE_CAPS *v = &p->values[i];
        if (!cap_matches(ReportType, UsagePage, LinkCollection, Usage, v->UsagePage, v->LinkCollection,
                         v->u.NotRange.Usage, v->u.NotRange.Usage)) continue;
        found++;
        if (copied < *ValueCapsLength) ValueCaps[copied++] = *v;
    }
    *ValueCapsLength = (uint16_t)copied;
    if (found == 0) return HIDP_STATUS_USAGE_NOT_FOUND;
    return found > copied ? HIDP_STATUS_BUFFER_TOO_SMALL : HIDP_STATUS_SUCCESS;
}

uint32_t HidP_MaxUsageListLength(int32_t ReportType, uint16_t UsagePage, void *PreparsedData)
{
    PREPARSED *p = valid(PreparsedData);
    uint32_t count = 0;
    if (p == NULL || ReportType != HidP_Input) return 0;
    for (unsigned i = 0; i < p->caps.NumberInputButtonCaps; i++) {
        HIDP_BUTTON_CAPS *b = &p->buttons[i];
        if (UsagePage == 0 || UsagePage == b->UsagePage)
            count += b->IsRange ? (uint32_t)(b->u.Range.UsageMax - b->u.Range.UsageMin + 1) : 1;
    }
    return count;
}

/* Checks the report against the report type's length and the report id. */
static NTSTATUS check_report(PREPARSED *p, int32_t reportType, const uint8_t *report, uint32_t length)
{
    if (reportType < HidP_Input || reportType > HidP_Feature) return HIDP_STATUS_INVALID_REPORT_TYPE;
    uint32_t expected = reportType == HidP_Input ? p->caps.InputReportByteLength
                      : reportType == HidP_Output ? p->caps.OutputReportByteLength : p->caps.FeatureReportByteLength;
    if (length != expected || length == 0) return HIDP_STATUS_INVALID_REPORT_LENGTH;
    return report[0] == 0 ? HIDP_STATUS_SUCCESS : HIDP_STATUS_INCOMPATIBLE_REPORT_ID;
}

static uint32_t field(const uint8_t *report, unsigned bit, unsigned count)
{
    uint32_t value = 0;
    for (unsigned i = 0; i < count; i++, bit++)
        if ((report[1 + bit / 8] >> (bit % 8)) & 1) value |= (uint32_t)1 << i;
    return value;
}

NTSTATUS HidP_GetUsages(int32_t ReportType, uint16_t UsagePage, uint16_t LinkCollection, uint16_t *UsageList,
                        uint32_t *UsageLength, void *PreparsedData, const uint8_t *Report, uint32_t ReportLength)
{
    PREPARSED *p = valid(PreparsedData);
    uint32_t on = 0;
    int found = 0;
    if (p == NULL) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    NTSTATUS status = check_report(p, ReportType, Report, ReportLength);
    if (status != HIDP_STATUS_SUCCESS) return status;
    for (unsigned i = 0; i < p->caps.NumberInputButtonCaps; i++) {
        HIDP_BUTTON_CAPS *b = &p->buttons[i];
        uint16_t first = b->u.Range.UsageMin, last = b->IsRange ? b->u.Range.UsageMax : first;
        if (UsagePage == 0 || !cap_matches(ReportType, UsagePage, LinkCollection, 0, b->UsagePage, b->LinkCollection, first, last))
            continue;
        found = 1;
        for (unsigned u = first; u <= last; u++) {
            if (!field(Report, p->buttonBit[i] + (u - first), 1)) continue;
            if (on < *UsageLength) UsageList[on] = (uint16_t)u;
            on++;
        }
    }
    if (!found) return HIDP_STATUS_USAGE_NOT_FOUND;
    status = on > *UsageLength ? HIDP_STATUS_BUFFER_TOO_SMALL : HIDP_STATUS_SUCCESS;
    *UsageLength = on;
    return status;
}

NTSTATUS HidP_GetUsageValue(int32_t ReportType, uint16_t UsagePage, uint16_t LinkCollection, uint16_t Usage,
                            uint32_t *UsageValue, void *PreparsedData, const uint8_t *Report, uint32_t ReportLength)
{
    PREPARSED *p = valid(PreparsedData);
    if (p == NULL) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    NTSTATUS status = check_report(p, ReportType, Report, ReportLength);
    if (status != HIDP_STATUS_SUCCESS) return status;
    for (unsigned i = 0; i < p->caps.NumberInputValueCaps; i++) {
        HIDP_VALUE_CAPS *v = &p->values[i];
        if (UsagePage == 0 || Usage == 0
            || !cap_matches(ReportType, UsagePage, LinkCollection, Usage, v->UsagePage, v->LinkCollection,
                            v->u.NotRange.Usage, v->u.NotRange.Usage)) continue;
        *UsageValue = field(Report, p->valueBit[i], v->BitSize);
        return HIDP_STATUS_SUCCESS;
    }
    return HIDP_STATUS_USAGE_NOT_FOUND;
}

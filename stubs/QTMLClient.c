/*
 * Stand-in for QuickTime for Windows (QTMLClient.dll), which cannot be had here.
 * It exports only the calls that ID3Tag's NativeMethods declares. A movie is the file opened
 * through TagLib's C binding, and the movie's metadata holds the file's title, artist,
 * album, year and genre as UTF-8 items under iTunes' short-form keys.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <taglib/tag_c.h>

#define FOUR(a, b, c, d) (((uint32_t)(a) << 24) | ((uint32_t)(b) << 16) | ((uint32_t)(c) << 8) | (uint32_t)(d))

enum { noErr = 0, fnfErr = -43, paramErr = -50, noMovieFound = -2048, itemNotFound = -1 };
enum { kQTMetaDataTypeUTF8 = 1, maxOpenFiles = 16, maxItems = 5 };

#pragma pack(push, 2)
typedef struct { int16_t vRefNum; int32_t parID; unsigned char name[256]; } FSSpec;
#pragma pack(pop)

typedef struct { uint32_t key; char *value; } MetaDataItem;
typedef struct { int count; MetaDataItem items[maxItems]; } MetaData;

static char *openFiles[maxOpenFiles];

int16_t InitializeQTML(int32_t flag) { return noErr; }
void TerminateQTML(void) { }
int16_t EnterMovies(void) { return noErr; }
void ExitMovies(void) { }

/* The whole native path goes into the name, as a Pascal string. */
int16_t NativePathNameToFSSpec(const char *inName, FSSpec *outFile, int32_t flags)
{
    size_t len = strlen(inName);
    if (len > 255)
        return paramErr;
    memset(outFile, 0, sizeof(FSSpec));
    outFile->name[0] = (unsigned char)len;
    memcpy(outFile->name + 1, inName, len);
    return noErr;
}

int16_t OpenMovieFile(const FSSpec *fileSpec, int16_t *resRefNum, int8_t permission)
{
    char path[256];
    FILE *f;
    int i;
    memcpy(path, fileSpec->name + 1, fileSpec->name[0]);
    path[fileSpec->name[0]] = 0;
    if ((f = fopen(path, "rb")) == NULL)
        return fnfErr;
    fclose(f);
    for (i = 0; i < maxOpenFiles && openFiles[i] != NULL; i++)
        ;
    if (i == maxOpenFiles)
        return paramErr;
    openFiles[i] = strdup(path);
    *resRefNum = (int16_t)(i + 1);
    return noErr;
}

int16_t CloseMovieFile(int16_t resRefNum)
{
    if (resRefNum < 1 || resRefNum > maxOpenFiles || openFiles[resRefNum - 1] == NULL)
        return paramErr;
    free(openFiles[resRefNum - 1]);
    openFiles[resRefNum - 1] = NULL;
    return noErr;
}

int16_t NewMovieFromFile(void **theMovie, int16_t resRefNum, int16_t *resId, unsigned char *resName,
                         int16_t newMovieFlags, unsigned char *dataRefWasChanged)
{
    TagLib_File *file;
    if (resRefNum < 1 || resRefNum > maxOpenFiles || openFiles[resRefNum - 1] == NULL)
        return paramErr;
    file = taglib_file_new(openFiles[resRefNum - 1]);
    if (file == NULL || !taglib_file_is_valid(file)) {
        if (file != NULL)
            taglib_file_free(file);
        return noMovieFound;
    }
    if (dataRefWasChanged != NULL)
        *dataRefWasChanged = 0;
    *theMovie = file;
    return noErr;
}

void DisposeMovie(void *theMovie)
{
    taglib_file_free((TagLib_File *)theMovie);
}

static void addItem(MetaData *metaData, uint32_t key, const char *value)
{
    if (value != NULL && value[0] != 0) {
        metaData->items[metaData->count].key = key;
        metaData->items[metaData->count].value = strdup(value);
        metaData->count++;
    }
}

int32_t QTCopyMovieMetaData(void *inMovie, MetaData **outMetaData)
{
    TagLib_Tag *tag = taglib_file_tag((TagLib_File *)inMovie);
    MetaData *metaData = calloc(1, sizeof(MetaData));
    char year[16] = "";
    if (tag != NULL) {
        addItem(metaData, FOUR(0xA9, 'n', 'a', 'm'), taglib_tag_title(tag));
        addItem(metaData, FOUR(0xA9, 'A', 'R', 'T'), taglib_tag_artist(tag));
        addItem(metaData, FOUR(0xA9, 'a', 'l', 'b'), taglib_tag_album(tag));
        if (taglib_tag_year(tag) != 0)
            snprintf(year, sizeof(year), "%u", taglib_tag_year(tag));
        addItem(metaData, FOUR(0xA9, 'd', 'a', 'y'), year);
        addItem(metaData, FOUR(0xA9, 'g', 'e', 'n'), taglib_tag_genre(tag));
        taglib_tag_free_strings();
    }
    *outMetaData = metaData;
    return noErr;
}

int32_t QTMetaDataRelease(MetaData *inMetaData)
{
    int i;
    for (i = 0; i < inMetaData->count; i++)
        free(inMetaData->items[i].value);
    free(inMetaData);
    return noErr;
}

/* Items are numbered from 1; 0 is an uninitialized item. The key is an OSType in native order. */
int32_t QTMetaDataGetNextItem(MetaData *inMetaData, uint32_t inMetaDataFormat, uint64_t inCurrentItem,
                              uint32_t inKeyFormat, const unsigned char *inKeyPtr, uint32_t inKeySize,
                              uint64_t *outNextItem)
{
    uint32_t key;
    uint64_t i;
    *outNextItem = 0;
    if ((inMetaDataFormat != 0 && inMetaDataFormat != FOUR('i', 't', 'm', 's')) ||
        inKeyFormat != FOUR('i', 't', 's', 'k') || inKeySize != sizeof(key))
        return paramErr;
    memcpy(&key, inKeyPtr, sizeof(key));
    for (i = inCurrentItem; i < (uint64_t)inMetaData->count; i++) {
        if (inMetaData->items[i].key == key) {
            *outNextItem = i + 1;
            return noErr;
        }
    }
    return itemNotFound;
}

int32_t QTMetaDataGetItemProperty(MetaData *inMetaData, uint64_t inItem, uint32_t inPropClass,
                                  uint32_t inPropID, uint32_t inPropValueSize, void *outPropValueAddress,
                                  uint32_t *outPropValueSizeUsed)
{
    uint32_t dataType = kQTMetaDataTypeUTF8;
    if (inItem < 1 || inItem > (uint64_t)inMetaData->count || inPropClass != FOUR('m', 'd', 'i', 't') ||
        inPropID != FOUR('d', 't', 'y', 'p') || inPropValueSize < sizeof(dataType))
        return paramErr;
    memcpy(outPropValueAddress, &dataType, sizeof(dataType));
    if (outPropValueSizeUsed != NULL)
        *outPropValueSizeUsed = sizeof(dataType);
    return noErr;
}

/* With no buffer, only the value's size in bytes is given. */
int32_t QTMetaDataGetItemValue(MetaData *inMetaData, uint64_t inItem, unsigned char *outValuePtr,
                               uint32_t inValueSize, uint32_t *outActualSize)
{
    uint32_t size;
    if (inItem < 1 || inItem > (uint64_t)inMetaData->count)
        return paramErr;
    size = (uint32_t)strlen(inMetaData->items[inItem - 1].value);
    if (outValuePtr != NULL) {
        if (inValueSize < size)
            return paramErr;
        memcpy(outValuePtr, inMetaData->items[inItem - 1].value, size);
    }
    if (outActualSize != NULL)
        *outActualSize = size;
    return noErr;
}

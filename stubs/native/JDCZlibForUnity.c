/* Stand-in for the native plug-in JDCZlibForUnity that src/JDCZlibWrapper.cs loads: zlib
 * (RFC 1950) compression of the app's messages, doing the real work with the system's zlib.
 * The buffers it returns belong to the library and stay valid until the next call. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

static unsigned char *compressed;
static uLong compressed_size;
static char *text;
static size_t text_size;

void JDCZlibInitialize(void)
{
}

int JDCZlibCompress(const char *source, int64_t *address, int64_t *size)
{
    uLong length = (uLong)strlen(source);
    uLongf bound = compressBound(length);
    if (bound > compressed_size) {
        unsigned char *grown = realloc(compressed, bound);
        if (grown == NULL)
            return 0;
        compressed = grown;
        compressed_size = bound;
    }
    if (compress(compressed, &bound, (const Bytef *)source, length) != Z_OK)
        return 0;
    *address = (int64_t)(intptr_t)compressed;
    *size = (int64_t)bound;
    return 1;
}

/* Returns the inflated text, NUL-terminated, or NULL when the data is not a whole zlib stream. */
const char *JDCZlibDeCompress(const unsigned char *source, int length)
{
    z_stream stream;
    int status;
    memset(&stream, 0, sizeof stream);
    if (inflateInit(&stream) != Z_OK)
        return NULL;
    stream.next_in = (Bytef *)source;
    stream.avail_in = (uInt)length;
    do {
        if (text_size < stream.total_out + 1024 + 1) {
            size_t wanted = (stream.total_out + 1024) * 2 + 1;
            char *grown = realloc(text, wanted);
            if (grown == NULL) {
                inflateEnd(&stream);
                return NULL;
            }
            text = grown;
            text_size = wanted;
        }
        stream.next_out = (Bytef *)text + stream.total_out;
        stream.avail_out = (uInt)(text_size - stream.total_out - 1);
        status = inflate(&stream, Z_NO_FLUSH);
    } while (status == Z_OK);
    inflateEnd(&stream);
    if (status != Z_STREAM_END)
        return NULL;
    text[stream.total_out] = '\0';
    return text;
}

/*
 * Reads a media file's tags through QuickTime: the path is turned into an FSSpec, the file is
 * opened as a movie, and the movie's metadata is copied out. qtGetID3Tag then asks
 * getMetaDataValue for five short-form keys. Each lookup finds the first item with that key,
 * checks its data type and decodes its bytes into a string. A failure along the way returns early
 * and sets nothing further. The file is closed as soon as the movie is built, and the metadata and
 * the movie are released after the fields are set.
 */
using System;
using System.Text;

namespace ID3Tag
{
    public partial class ID3Simple
    {
        /// <summary>
        /// Permission passed to OpenMovieFile; the file is opened only for reading.
        /// </summary>
        private const sbyte fsRdPerm = 1;
        /// <summary>
        /// Flag for NewMovieFromFile that makes the new movie active.
        /// </summary>
        private const short newMovieActive = 1;
        /// <summary>
        /// Zero as the storage format lets QTMetaDataGetNextItem search every storage format.
        /// </summary>
        private const UInt32 kQTMetaDataStorageFormatWildcard = 0;
        private const UInt32 kQTMetaDataKeyFormatiTunesShortForm = 0x6974736B; // 'itsk'
        private const UInt32 kPropertyClass_MetaDataItem = 0x6D646974; // 'mdit'
        private const UInt32 kQTMetaDataItemPropertyID_DataType = 0x64747970; // 'dtyp'
        /// <summary>
        /// The item data types getMetaDataValue can decode; any other type gives "".
        /// </summary>
        private const UInt32 kQTMetaDataTypeUTF8 = 1;
        private const UInt32 kQTMetaDataTypeUTF16BE = 2;

        /// <summary>
        /// Opens the file as a QuickTime movie and reads its title, artist, album, year and genre
        /// from the movie's metadata. A file that is not a movie, or a missing value, leaves "".
        /// </summary>
        private unsafe void qtGetID3Tag(String file)
        {
            NativeMethods.FSSpec spec;
            short refNum = 0;
            short resId = 0;
            short err;
            IntPtr movie = IntPtr.Zero;
            IntPtr metaData = IntPtr.Zero;
            // The native call takes a NUL-terminated byte string, built here with
            // Encoding.Default.
            byte[] path = Encoding.Default.GetBytes(file + "\0");

            fixed (byte* p = path)
            {
                err = NativeMethods.NativePathNameToFSSpec((sbyte*)p, &spec, 0);
            }
            // The || short-circuits, so OpenMovieFile runs only when the path was converted.
            if (err != 0 || NativeMethods.OpenMovieFile(&spec, &refNum, fsRdPerm) != 0)
            {
                return;
            }
            err = NativeMethods.NewMovieFromFile(&movie, refNum, &resId, null, newMovieActive, null);
            // The file reference is closed before err is checked, so it is released whether or not
            // the movie was built; the movie itself is kept.
            NativeMethods.CloseMovieFile(refNum);
            if (err != 0)
            {
                return;
            }

            // Metadata is released only when the copy succeeded, since only then does metaData
            // hold a reference.
            if (NativeMethods.QTCopyMovieMetaData(movie, &metaData) == 0)
            {
                // iTunes' keys; the copyright sign is one byte, 0xA9, in a four-character code.
                title = getMetaDataValue(metaData, "\u00A9nam");
                artist = getMetaDataValue(metaData, "\u00A9ART");
                album = getMetaDataValue(metaData, "\u00A9alb");
                year = getMetaDataValue(metaData, "\u00A9day");
                genre = getMetaDataValue(metaData, "\u00A9gen");
                NativeMethods.QTMetaDataRelease(metaData);
            }
            // Reached on every path once NewMovieFromFile has succeeded, including a failed
            // metadata copy.
            NativeMethods.DisposeMovie(movie);
        }

        /// <summary>
        /// Returns the value of the first item whose four-character key matches key, or "" when
        /// there is none, when its size is zero, or when its type is neither UTF-8 nor UTF-16BE.
        /// </summary>
        private unsafe String getMetaDataValue(IntPtr metaData, String key)
        {
            sbyte* code = stackalloc sbyte[5];
            UInt64 item = 0;
            UInt32 dataType = 0;
            UInt32 size = 0;

            for (int i = 0; i < 4; i++)
            {
                code[i] = (sbyte)key[i];
            }
            code[4] = 0;
            UInt32 keyValue = fourCharToLong(code);

            // Three lookups run in order, each only if the one before returned 0: find the item,
            // starting from item 0; read its data type; then ask for the value's size with no
            // buffer.
            if (NativeMethods.QTMetaDataGetNextItem(metaData, kQTMetaDataStorageFormatWildcard, 0,
                    kQTMetaDataKeyFormatiTunesShortForm, (byte*)&keyValue, sizeof(UInt32), &item) != 0 ||
                NativeMethods.QTMetaDataGetItemProperty(metaData, item, kPropertyClass_MetaDataItem,
                    kQTMetaDataItemPropertyID_DataType, sizeof(UInt32), &dataType, null) != 0 ||
                NativeMethods.QTMetaDataGetItemValue(metaData, item, null, 0, &size) != 0 || size == 0)
            {
                return "";
            }

            byte[] value = new byte[size];
            fixed (byte* v = value)
            {
                // The second call fills the buffer and writes the byte count actually used back
                // into size, which the decoders then take as the length.
                if (NativeMethods.QTMetaDataGetItemValue(metaData, item, v, size, &size) != 0)
                {
                    return "";
                }
                if (dataType == kQTMetaDataTypeUTF8)
                {
                    return Utf82String((sbyte*)v, (int)size);
                }
                if (dataType == kQTMetaDataTypeUTF16BE)
                {
                    return Utf16BE2String((sbyte*)v, (int)size);
                }
            }
            return "";
        }
    }
}

/*
 * Declares the QuickTime and C runtime entry points called from unsafe code. Pointer parameters
 * take the addresses of locals, fixed buffers or stackalloc memory, and the return codes come back
 * unchanged for callers to test against 0. QuickTime for Windows needs InitializeQTML and
 * EnterMovies before the movie calls, and ExitMovies and TerminateQTML when done.
 */
using System;
using System.Runtime.InteropServices;

namespace ID3Tag
{
    /// <summary>
    /// The native calls of QuickTime for Windows (QTMLClient.dll) and of the C runtime (msvcrt.dll).
    /// </summary>
    internal static unsafe class NativeMethods
    {
        // An FSSpec in QuickTime's 2-byte packing; on Windows its name holds the whole native path
        // as a Pascal string.
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct FSSpec
        {
            public short vRefNum;
            /// <summary>
            /// With Pack = 2 this field sits at offset 2, right after vRefNum, not at 4.
            /// </summary>
            public int parID;
            /// <summary>
            /// One length byte followed by up to 255 characters.
            /// </summary>
            public fixed byte name[256];
        }

        [DllImport("QTMLClient.dll")]
        internal static extern short InitializeQTML(int flag);

        [DllImport("QTMLClient.dll")]
        internal static extern void TerminateQTML();

        [DllImport("QTMLClient.dll")]
        internal static extern short EnterMovies();

        [DllImport("QTMLClient.dll")]
        internal static extern void ExitMovies();

        [DllImport("QTMLClient.dll")]
        internal static extern short NativePathNameToFSSpec(sbyte* inName, FSSpec* outFile, int flags);

        /// <summary>
        /// permission is one signed byte; ID3SimpleQT passes 1 for read access.
        /// </summary>
        [DllImport("QTMLClient.dll")]
        internal static extern short OpenMovieFile(FSSpec* fileSpec, short* resRefNum, sbyte permission);

        [DllImport("QTMLClient.dll")]
        internal static extern short CloseMovieFile(short resRefNum);

        /// <summary>
        /// resName and dataRefWasChanged may be passed as null, as ID3SimpleQT does.
        /// </summary>
        [DllImport("QTMLClient.dll")]
        internal static extern short NewMovieFromFile(IntPtr* theMovie, short resRefNum, short* resId,
            byte* resName, short newMovieFlags, byte* dataRefWasChanged);

        [DllImport("QTMLClient.dll")]
        internal static extern void DisposeMovie(IntPtr theMovie);

        /// <summary>
        /// The metadata calls return 32-bit status codes, while the older movie calls return 16-bit
        /// ones.
        /// </summary>
        [DllImport("QTMLClient.dll")]
        internal static extern int QTCopyMovieMetaData(IntPtr inMovie, IntPtr* outMetaData);

        [DllImport("QTMLClient.dll")]
        internal static extern int QTMetaDataRelease(IntPtr inMetaData);

        [DllImport("QTMLClient.dll")]
        internal static extern int QTMetaDataGetNextItem(IntPtr inMetaData, UInt32 inMetaDataFormat,
            UInt64 inCurrentItem, UInt32 inKeyFormat, byte* inKeyPtr, UInt32 inKeySize, UInt64* outNextItem);

        [DllImport("QTMLClient.dll")]
        internal static extern int QTMetaDataGetItemProperty(IntPtr inMetaData, UInt64 inItem,
            UInt32 inPropClass, UInt32 inPropID, UInt32 inPropValueSize, void* outPropValueAddress,
            UInt32* outPropValueSizeUsed);

        /// <summary>
        /// With outValuePtr null and inValueSize 0, the call only reports the value's size in
        /// outActualSize.
        /// </summary>
        [DllImport("QTMLClient.dll")]
        internal static extern int QTMetaDataGetItemValue(IntPtr inMetaData, UInt64 inItem,
            byte* outValuePtr, UInt32 inValueSize, UInt32* outActualSize);

        /// <summary>
        /// Counts bytes up to the first NUL, not characters.
        /// </summary>
        [DllImport("msvcrt.dll")]
        internal static extern int strlen(sbyte* str);
    }
}

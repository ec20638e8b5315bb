/*
 * Holds five text tag fields (title, artist, album, year, genre) and returns them through getters.
 * The path constructor blanks the fields and calls qtGetID3Tag only when the file exists. The
 * five-argument constructor sets the fields directly. InitQT and DisposeQT start and stop the
 * native QuickTime layer. The private helpers turn QuickTime four-character codes into integers
 * and decode raw byte buffers into strings.
 */
using System;
using System.Text;
using System.IO;

namespace ID3Tag
{
    public partial class ID3Simple
    {
        /// <summary>
        /// Only the path constructor sets file, so an object built with the five-argument
        /// constructor has a null file.
        /// </summary>
        private String file, title, artist, album, year, genre;

        public ID3Simple(String title, String artist, String album, String genre, String year)
        {
            this.title = title;
            this.artist = artist;
            this.album = album;
            this.genre = genre;
            this.year = year;
        }

        public ID3Simple(String file)
        {
            // Starting every field as an empty string means that, when the file does not exist,
            // each getter returns "" rather than null.
            title = artist = album = year = genre = "";
            this.file = file;
            if (File.Exists(file))
            {
                qtGetID3Tag(file);
            }
        }

        public static void InitQT()
        {
            // QTML is initialised before EnterMovies, and DisposeQT undoes the two calls in
            // reverse order.
            NativeMethods.InitializeQTML(0);
            NativeMethods.EnterMovies();
        }

        public static void DisposeQT()
        {
            NativeMethods.ExitMovies();
            NativeMethods.TerminateQTML ();
        }

        public String getTitle()
        {
            return title;
        }

        public String getArtist()
        {
            return artist;
        }

        public String getAlbum()
        {
            return album;
        }

        public String getYear()
        {
            return year;
        }

        public String getGenre()
        {
            return genre;
        }

        private static unsafe UInt32 fourCharToLong(sbyte* code)
        {
            UInt32 val = 0;
            // strlen stops at the first zero byte, so a zero within the first four bytes also
            // makes the result 0.
            if (NativeMethods.strlen(code) >= 4)
            {
                // The first character goes into the high byte, as in QuickTime's four-character
                // codes: 'name' is 0x6E616D65. Codes shorter than four characters yield 0.
                val = ((UInt32)(byte)code[0] << 24) | ((UInt32)(byte)code[1] << 16) |
                    ((UInt32)(byte)code[2] << 8) | (byte)code[3];
            }
            return val;
        }

        /// <summary>
        /// Copies exactly len bytes, with no need for a terminating zero, then converts UTF-8 to
        /// UTF-16 and decodes it: bytes C3 A9 give "é".
        /// </summary>
        private unsafe String Utf82String(sbyte* value, int len)
        {
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                bytes[i] = (byte)*(value + i);
            }

            Encoding utf8 = Encoding.UTF8;
            Encoding utf16 = Encoding.Unicode;
            byte[] utf16bytes = Encoding.Convert(utf8, utf16, bytes);
            char[] utf16chars = new char[utf16.GetCharCount(utf16bytes, 0, utf16bytes.Length)];
            utf16.GetChars(utf16bytes, 0, utf16bytes.Length, utf16chars, 0);
            return new String(utf16chars);
        }

        /// <summary>
        /// Works like Utf82String but reads big-endian UTF-16: bytes 00 41 give "A".
        /// </summary>
        private unsafe String Utf16BE2String(sbyte* value, int len)
        {
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                bytes[i] = (byte)*(value + i);
            }

            Encoding utf16be = Encoding.BigEndianUnicode;
            Encoding utf16 = Encoding.Unicode;
            byte[] utf16bytes = Encoding.Convert(utf16be, utf16, bytes);
            char[] utf16chars = new char[utf16.GetCharCount(utf16bytes, 0, utf16bytes.Length)];
            utf16.GetChars(utf16bytes, 0, utf16bytes.Length, utf16chars, 0);
            return new String(utf16chars);
        }
    }
}

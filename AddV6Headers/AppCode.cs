/*
 * Helpers that move text between streams: copying all of one stream's text into another, wrapping
 * a string in a stream ready to read from its start, reading a stream's whole text from its
 * beginning, and rewinding a stream when it can be read and sought.
 */
using System.IO;

namespace AddV6Headers
{
    public static class AppCode
    {
        public static void Copy(Stream from, Stream to)
        {
            TextReader reader = new StreamReader(from);
            TextWriter writer = new StreamWriter(to);
            writer.Write(reader.ReadToEnd());
            // StreamWriter buffers its output, so without this flush the copied text might never
            // reach the target stream.
            writer.Flush();
        }

        public static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Writing leaves the position at the end, so resetting it lets the caller read the
            // string back from the first byte.
            stream.Position = 0;
            return stream;
        }

        public static string GetRequestBody(Stream stream)
        {
            StreamReader streamReader = new StreamReader(stream);
            // Seeking first means text read earlier does not shorten the result, and it requires a
            // seekable stream.
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            return streamReader.ReadToEnd();
        }

        public static void RewindStream(Stream stream)
        {
            if (stream.CanRead && stream.CanSeek)
            {
                stream.Position = 0;
            }
        }
    }
}

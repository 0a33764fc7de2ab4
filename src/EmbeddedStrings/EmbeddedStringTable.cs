/*
 * Loads a table of strings from a manifest resource of the executing assembly and serves them by
 * index, as text or as UTF-8 bytes. Initialize must run first: it opens the resource, wraps it in
 * a BinaryReader and reads the whole table into the shared strings array, leaving the stream open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EmbeddedStrings
{
    class EmbeddedStringTable
    {
        protected static Stream manifestStream;
        protected static BinaryReader reader;
        protected static string[] strings;
        public static void Initialize()
        {
            // The resource name is stored Base64-encoded and decoded as UTF-8 at run time.
            byte[] nameBytes = Convert.FromBase64String("U21pbGU=");
            string resourceName = Encoding.UTF8.GetString(nameBytes);
            manifestStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            reader = new BinaryReader(manifestStream);
            strings = ReadStrings();
        }
        public static string[] ReadStrings()
        {
            List<string> list = new List<string>();
            // The resource layout is a 32-bit count, then that many length-prefixed strings in the
            // form BinaryReader.ReadString expects.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                list.Add(reader.ReadString());
            }
            return list.ToArray();
        }

        public static string GetString(int id)
        {
            return Encoding.UTF8.GetString(
                   GetBytes(id)
               );
        }
        public static byte[] GetBytes(int id)
        {
            // An empty table throws ApplicationException. An id outside 0 to count-1 throws
            // IndexOutOfRangeException from the array access.
            if (strings.Count() <= 0)
            {
                throw new ApplicationException();
            }
            return Encoding.UTF8.GetBytes(strings[id]);
        }
    }
}

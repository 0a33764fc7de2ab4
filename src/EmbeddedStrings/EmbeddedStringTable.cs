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
            byte[] biteys = Convert.FromBase64String("U21pbGU=");
            string textos = Encoding.UTF8.GetString(biteys);
            manifestStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(textos);
            reader = new BinaryReader(manifestStream);
            strings = ReadStrings();
        }
        public static string[] ReadStrings()
        {
            List<string> ak = new List<string>();
            int ji = reader.ReadInt32();
            for (int i = 0; i < ji; i++)
            {
                string al = reader.ReadString();
                ak.Add(al);
            }
            return ak.ToArray();
        }

        public static string GetString(int id)
        {
            return Encoding.UTF8.GetString(
                   GetBytes(id)
               );
        }
        public static byte[] GetBytes(int id)
        {
            if (strings.Count() <= 0)
            {
                throw new ApplicationException();
            }
            return Encoding.UTF8.GetBytes(strings[id]);
        }
    }
}

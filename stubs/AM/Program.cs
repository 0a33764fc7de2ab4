// Stand-in for AM.exe, the Amcache parser that Mecha downloads and runs: this machine has no Windows and no Amcache.hve.
// Usage: AM -f HIVE --csv DIR. Its stand-in hive is a text file with one executed file's path a line; for each it writes
// the file's SHA1 and last write time as CSV into DIR\<yyyyMMddHHmmss>_Amcache_UnassociatedFileEntries.csv, and no file for none.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

class AmcacheParser
{
    static void Main(string[] args)
    {
        string hive = args[Array.IndexOf(args, "-f") + 1];
        string dir = args[Array.IndexOf(args, "--csv") + 1];
        var rows = File.ReadAllLines(hive).Select(line => line.Trim()).Where(line => line != "").Select(Row).ToList();
        if (rows.Count == 0)
        {
            return;
        }
        rows.Insert(0, "ApplicationName,ProgramId,FileKeyLastWriteTimestamp,SHA1,IsOsComponent,FullPath,Name,FileExtension,LinkDate");
        File.WriteAllLines(Path.Combine(dir, $"{DateTime.Now:yyyyMMddHHmmss}_Amcache_UnassociatedFileEntries.csv"), rows);
    }

    static string Row(string path)
    {
        string sha1;
        using (var sha = SHA1.Create())
        using (var file = File.OpenRead(path))
        {
            sha1 = string.Concat(sha.ComputeHash(file).Select(b => b.ToString("x2")));
        }
        string written = File.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm:ss");
        return string.Join(",", new[] { "Unassociated", "", written, sha1, "False", path, Path.GetFileName(path), Path.GetExtension(path), "" }.Select(Field));
    }

    // A CSV field: quoted where it holds a comma or a quote, its quotes doubled.
    static string Field(string value) =>
        value.Contains(",") || value.Contains("\"") ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
}

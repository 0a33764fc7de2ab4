using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

internal class Module
{
    public static string DecryptString(string s)
    {
        try
        {
            using (var provider1 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            using (var provider2 = new System.Security.Cryptography.AesCryptoServiceProvider())
            {
                if (Assembly.GetCallingAssembly() != Assembly.GetExecutingAssembly())
                {
                    return Environment.UserName;
                }
                var hash = provider1.ComputeHash(Encoding.UTF8.GetBytes("0123456"));
                provider1.Clear();
                provider1.Dispose();

                var bes = Convert.FromBase64String(s);
                provider2.Padding = System.Security.Cryptography.PaddingMode.ISO10126;
                provider2.Mode = System.Security.Cryptography.CipherMode.CBC;
                provider2.Key = hash;
                provider2.IV = hash;
                var de = provider2.CreateDecryptor();
                var final = de.TransformFinalBlock(bes, 0, bes.Length);
                provider2.Clear();
                provider2.Dispose();

                return Encoding.UTF8.GetString(final);
            }
        } catch
        {

        }
        return Environment.UserName;
    }
}

internal class HashScanner
{
    static HashScanner()
    {
        Costura.AssemblyLoader.Attach();
    }

    static async Task Main(string[] args)
    {
        Console.WriteLine(@"
    _/      _/                      _/                  
   _/_/  _/_/    _/_/      _/_/_/  _/_/_/      _/_/_/   
  _/  _/  _/  _/_/_/_/  _/        _/    _/  _/    _/    
 _/      _/  _/        _/        _/    _/  _/    _/     
_/      _/    _/_/_/    _/_/_/  _/    _/    _/_/_/      

> Amcache hash detector - invite.example/community <
                 C# edition btw");
        Console.Title = "Mecha | invite.example/community";

        var outputPath = $@"C:\Users\{Environment.UserName}\Mecha";
        if (Directory.Exists(outputPath))
        {
            Directory.Delete(outputPath, true);
        }
        Directory.CreateDirectory($@"C:\Users\{Environment.UserName}\Mecha");

        string amf = Mecha.Properties.Settings.Default.AMDownloadUrl;

        string path1 = $@"C:\Users\{Environment.UserName}\Mecha\";
        string path2 = Path.Combine(path1, Path.GetFileName(amf));
        using (WebClient wc = new WebClient())
        {
            wc.DownloadFile(amf, path2);
        }

        string usr = Environment.UserName;
        string cp = $@"-f C:\Windows\appcompat\Programs\Amcache.hve --csv ""C:\Users\{usr}\Mecha\\""";
        var processes_as = new ProcessStartInfo
        {
            FileName = $@"C:\users\{usr}\mecha\AM.exe",
            Arguments = cp,
            RedirectStandardOutput = false,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using (Process p = new Process())
        {
            p.StartInfo = processes_as;
            p.Start();
            p.WaitForExit();
        }


        string path = $@"C:\Users\{Environment.UserName}\Mecha\";
        string[] files = Directory.GetFiles(path, "*.csv");
        string f_u = files.FirstOrDefault(f => f.Contains("Amcache_UnassociatedFileEntries"));
        string k = "YOUR_VIRUSTOTAL_API_KEY";


        Console.WriteLine("[!] I recommend to use your private api to avoid Public APIs saturation");
        Console.Write("Custom VirusTotal API Key: ");
        string key = Console.ReadLine().Trim();
        if (!string.IsNullOrEmpty(key))
        {
            k = key;
        }

        Console.Clear();
        Console.WriteLine(@"
    _/      _/                      _/                  
   _/_/  _/_/    _/_/      _/_/_/  _/_/_/      _/_/_/   
  _/  _/  _/  _/_/_/_/  _/        _/    _/  _/    _/    
 _/      _/  _/        _/        _/    _/  _/    _/     
_/      _/    _/_/_/    _/_/_/  _/    _/    _/_/_/      
  
> Amcache hash detector - invite.example/community <
                wait until i scan");

        if (f_u != null)
        {
            using (StreamReader h = new StreamReader(f_u))
            {
                
                string linea = await h.ReadLineAsync();
                    TimeSpan tiempoDeEjecucion = TimeSpan.FromMilliseconds((uint)Environment.TickCount);
                    DateTime fechaDeEjecucion = DateTime.Now - tiempoDeEjecucion;

                string zsxx;
                while (!h.EndOfStream) {
                    zsxx = await h.ReadLineAsync();
                    string[] parts = Regex.Split(zsxx, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)").Select(c => c.Trim('"').Replace("\"\"", "\"")).ToArray();
                    if (parts.Length < 9) continue;
                    string f_t = parts[2];

                    if (!DateTime.TryParse(f_t, out DateTime parsediD)) continue; if (parsediD < fechaDeEjecucion) continue;

                        string s1hash = parts[3];
                        string filePath = parts[5];
                        string fileName = parts[6];
                        string amcacheTime = parts[8];
                        string data = await QueryVirusTotalAsync(k, s1hash);


                        try
                        {
                            JObject results = JObject.Parse(data);
                            JArray names = (JArray)results["data"]["attributes"]["names"];
                            string scanUrl = (string)results["data"]["id"];


                            string outputFilePath = $@"C:\Users\{Environment.UserName}\Mecha\res.txt";
                            using (StreamWriter writer = new StreamWriter(outputFilePath, true))
                            {
                                await writer.WriteLineAsync($"[+] SHA1: {s1hash}");
                                await writer.WriteLineAsync($"[+] FullPath: {filePath}");
                                await writer.WriteLineAsync($"[+] Name: {fileName}");
                                await writer.WriteLineAsync($"[+] Names: {string.Join(", ", names)}");
                                await writer.WriteLineAsync($"[+] Executed on: {parsediD}");
                                await writer.WriteLineAsync($"[+] Scan URL: https://www.virustotal.com/gui/file/{scanUrl}/detection");
                                await writer.WriteLineAsync("- - - - - - - - - - - - - - - - - - - - - -");
                            }
                        } catch (Exception)
                        {
                            Console.WriteLine($"[-] {s1hash}: {data}");
                            continue;
                        }

                    }
            }
        } else
        {
            Console.WriteLine("no encontré nada pa");
        }
        File.AppendAllText($@"C:\Users\{Environment.UserName}\Mecha\res.txt", "");
        Process.Start("notepad.exe", $@"C:\Users\{Environment.UserName}\Mecha\res.txt");
        Process.Start(
                "explorer.exe",
                $@"C:\Users\{Environment.UserName}\Mecha"
            );
    }
    static async Task<string> QueryVirusTotalAsync(string apiKey, string sha1)
    {
        using (HttpClient hh = new HttpClient())
        {
            string ulr = $"{Mecha.Properties.Settings.Default.VirusTotalFilesApi}{sha1}";

            hh.DefaultRequestHeaders.Add("x-apikey", apiKey);

            var mm = await hh.GetAsync(ulr);
            string ss = await mm.Content.ReadAsStringAsync();
            return ss;
        }
    }
}

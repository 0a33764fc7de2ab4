/*
 * Runs an Amcache scan. Main recreates a Mecha folder in the user profile, downloads a parser
 * executable from the configured URL and runs it on the system Amcache.hve to produce CSV files.
 * It then reads the unassociated-file-entries CSV and looks up, through QueryVirusTotalAsync, the
 * SHA-1 of each row whose time is at or after boot. Parsed results are appended to res.txt, and
 * unparsable replies are printed. The run ends by opening res.txt in Notepad and the folder in
 * Explorer. Module.DecryptString separately decrypts Base64 AES text for other classes, falling
 * back to the user name.
 */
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
    /// <summary>
    /// Returns the user name instead of plaintext when called from another assembly or when any
    /// step throws, such as bad Base64 or a padding error.
    /// </summary>
    public static string DecryptString(string s)
    {
        try
        {
            using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            using (var aes = new System.Security.Cryptography.AesCryptoServiceProvider())
            {
                if (Assembly.GetCallingAssembly() != Assembly.GetExecutingAssembly())
                {
                    return Environment.UserName;
                }
                // MD5 yields 16 bytes, so the same hash serves as both a 128-bit AES key and the
                // IV.
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes("0123456"));
                md5.Clear();
                md5.Dispose();

                var encrypted = Convert.FromBase64String(s);
                aes.Padding = System.Security.Cryptography.PaddingMode.ISO10126;
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;
                aes.Key = hash;
                aes.IV = hash;
                var decryptor = aes.CreateDecryptor();
                var decrypted = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                aes.Clear();
                aes.Dispose();

                return Encoding.UTF8.GetString(decrypted);
            }
        } catch
        {

        }
        return Environment.UserName;
    }
}

internal class HashScanner
{
    /// <summary>
    /// Runs before Main, so embedded assemblies such as Newtonsoft.Json can be resolved when Main
    /// first needs them.
    /// </summary>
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

        // Deleting and recreating the folder clears CSVs and res.txt from earlier runs, so the CSV
        // search and the appends below see only this run's output.
        var outputPath = $@"C:\Users\{Environment.UserName}\Mecha";
        if (Directory.Exists(outputPath))
        {
            Directory.Delete(outputPath, true);
        }
        Directory.CreateDirectory(outputPath);

        string amDownloadUrl = Mecha.Properties.Settings.Default.AMDownloadUrl;

        string mechaFolder = $@"C:\Users\{Environment.UserName}\Mecha\";
        // The download is saved under the URL's last path segment, while the start info below runs
        // AM.exe from the same folder, so the two names must agree.
        string amPath = Path.Combine(mechaFolder, Path.GetFileName(amDownloadUrl));
        using (WebClient wc = new WebClient())
        {
            wc.DownloadFile(amDownloadUrl, amPath);
        }

        string user = Environment.UserName;
        // The doubled backslash before the closing quote keeps that quote from being read as
        // escaped on the command line, so the output directory argument ends where intended.
        string amArguments = $@"-f C:\Windows\appcompat\Programs\Amcache.hve --csv ""C:\Users\{user}\Mecha\\""";
        var amStart = new ProcessStartInfo
        {
            FileName = $@"C:\users\{user}\mecha\AM.exe",
            Arguments = amArguments,
            RedirectStandardOutput = false,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using (Process p = new Process())
        {
            p.StartInfo = amStart;
            p.Start();
            // Blocks until the parser exits, so its CSV files exist before the folder is listed.
            p.WaitForExit();
        }


        string[] files = Directory.GetFiles(mechaFolder, "*.csv");
        // Only the file whose name contains Amcache_UnassociatedFileEntries is used. The value is
        // null when the parser wrote no such file.
        string unassociatedCsv = files.FirstOrDefault(f => f.Contains("Amcache_UnassociatedFileEntries"));
        string apiKey = "YOUR_VIRUSTOTAL_API_KEY";


        Console.WriteLine("[!] I recommend to use your private api to avoid Public APIs saturation");
        Console.Write("Custom VirusTotal API Key: ");
        // An empty entry keeps the placeholder key.
        string customKey = Console.ReadLine().Trim();
        if (!string.IsNullOrEmpty(customKey))
        {
            apiKey = customKey;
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

        if (unassociatedCsv != null)
        {
            using (StreamReader reader = new StreamReader(unassociatedCsv))
            {
                
                // Skips the header row.
                await reader.ReadLineAsync();
                    // Casting TickCount to uint keeps the milliseconds since boot positive after
                    // the int wraps past about 24.9 days, up to about 49.7 days.
                    TimeSpan uptime = TimeSpan.FromMilliseconds((uint)Environment.TickCount);
                    DateTime bootTime = DateTime.Now - uptime;

                string row;
                while (!reader.EndOfStream) {
                    row = await reader.ReadLineAsync();
                    // Splits on commas only where an even number of quotes follows, which means
                    // outside quoted fields. It then strips the surrounding quotes and turns
                    // doubled quotes into single ones, so a,"b,c",d gives a / b,c / d.
                    string[] parts = Regex.Split(row, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)").Select(field => field.Trim('"').Replace("\"\"", "\"")).ToArray();
                    // Rows with fewer than 9 fields are skipped. Indexes 2, 3, 5 and 6 hold the
                    // last write time, SHA-1, path and name.
                    if (parts.Length < 9) continue;
                    string lastWrite = parts[2];

                    // Unparsable times and entries written before boot are skipped, so only files
                    // touched since the last start are queried.
                    if (!DateTime.TryParse(lastWrite, out DateTime lastWriteTime)) continue; if (lastWriteTime < bootTime) continue;

                        string sha1 = parts[3];
                        string filePath = parts[5];
                        string fileName = parts[6];
                        // Makes one request per row. The reply text is parsed below whether it is
                        // a report or an error.
                        string data = await QueryVirusTotalAsync(apiKey, sha1);


                        try
                        {
                            JObject results = JObject.Parse(data);
                            // A missing data, attributes or names member, as in an error reply,
                            // throws. The catch then prints the raw reply to the console instead
                            // of writing to res.txt.
                            JArray names = (JArray)results["data"]["attributes"]["names"];
                            string fileId = (string)results["data"]["id"];


                            string outputFilePath = $@"C:\Users\{Environment.UserName}\Mecha\res.txt";
                            // Opens the file in append mode, so each matched row adds one block.
                            using (StreamWriter writer = new StreamWriter(outputFilePath, true))
                            {
                                await writer.WriteLineAsync($"[+] SHA1: {sha1}");
                                await writer.WriteLineAsync($"[+] FullPath: {filePath}");
                                await writer.WriteLineAsync($"[+] Name: {fileName}");
                                await writer.WriteLineAsync($"[+] Names: {string.Join(", ", names)}");
                                await writer.WriteLineAsync($"[+] Executed on: {lastWriteTime}");
                                await writer.WriteLineAsync($"[+] Scan URL: https://www.virustotal.com/gui/file/{fileId}/detection");
                                await writer.WriteLineAsync("- - - - - - - - - - - - - - - - - - - - - -");
                            }
                        } catch (Exception)
                        {
                            Console.WriteLine($"[-] {sha1}: {data}");
                            continue;
                        }

                    }
            }
        } else
        {
            Console.WriteLine("no encontré nada pa");
        }
        // Creates res.txt empty if nothing was written, so Notepad opens an existing file.
        File.AppendAllText($@"C:\Users\{Environment.UserName}\Mecha\res.txt", "");
        Process.Start("notepad.exe", $@"C:\Users\{Environment.UserName}\Mecha\res.txt");
        Process.Start(
                "explorer.exe",
                $@"C:\Users\{Environment.UserName}\Mecha"
            );
    }
    /// <summary>
    /// Builds the lookup URL by appending the SHA-1 to the configured files endpoint. It returns
    /// the body text whatever the status code, leaving errors to the JSON parsing in Main.
    /// </summary>
    static async Task<string> QueryVirusTotalAsync(string apiKey, string sha1)
    {
        using (HttpClient client = new HttpClient())
        {
            string url = $"{Mecha.Properties.Settings.Default.VirusTotalFilesApi}{sha1}";

            client.DefaultRequestHeaders.Add("x-apikey", apiKey);

            var response = await client.GetAsync(url);
            return await response.Content.ReadAsStringAsync();
        }
    }
}

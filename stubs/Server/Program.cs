// Stand-in for the server that AM.exe is downloaded from and for VirusTotal's v3 files API, on 127.0.0.1: this machine
// has no internet. Usage: Server PORT SAMPLES KEY AMEXE. GET /tools/AM.exe answers AMEXE; GET /api/v3/files/{sha1}
// answers from the files in the folder SAMPLES, for the API key KEY alone, as VirusTotal does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

class Server
{
    const string FilesApi = "/api/v3/files/";

    static string Hex(HashAlgorithm algorithm, string path)
    {
        using (algorithm)
        using (var file = File.OpenRead(path))
        {
            return string.Concat(algorithm.ComputeHash(file).Select(b => b.ToString("x2")));
        }
    }

    static void Main(string[] args)
    {
        string key = args[2], amExe = args[3];
        var samples = Directory.GetFiles(args[1]).ToDictionary(path => Hex(SHA1.Create(), path));
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
        listener.Start();
        while (true)
        {
            var context = listener.GetContext();
            string path = context.Request.Url.AbsolutePath;
            var response = context.Response;
            byte[] body = new byte[0];
            response.StatusCode = 404;
            if (path == "/tools/AM.exe")
            {
                response.StatusCode = 200;
                body = File.ReadAllBytes(amExe);
            }
            else if (path.StartsWith(FilesApi))
            {
                response.ContentType = "application/json";
                string json = "{\"error\": {\"code\": \"NotFoundError\", \"message\": \"File not found\"}}";
                if (context.Request.Headers["x-apikey"] != key)
                {
                    response.StatusCode = 401;
                    json = "{\"error\": {\"code\": \"WrongCredentialsError\", \"message\": \"Wrong API key\"}}";
                }
                else if (samples.TryGetValue(path.Substring(FilesApi.Length).ToLowerInvariant(), out string sample))
                {
                    response.StatusCode = 200;
                    string name = Path.GetFileName(sample).Replace("\\", "\\\\").Replace("\"", "\\\"");
                    json = $"{{\"data\": {{\"id\": \"{Hex(SHA256.Create(), sample)}\", \"type\": \"file\", \"attributes\": {{\"names\": [\"{name}\"]}}}}}}";
                }
                body = Encoding.UTF8.GetBytes(json);
            }
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}

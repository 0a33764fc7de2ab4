/*
 * Resolves assembly load failures from deflate-compressed resources embedded in the executing
 * assembly. Attach hooks ResolveAssembly onto the current AppDomain's AssemblyResolve event once.
 * Each failed lookup then checks a cache of names already known to be missing, then assemblies
 * already loaded, then the assemblyNames and symbolNames maps. Those maps turn a lowercased,
 * culture-prefixed simple name into a manifest resource name. Found resources are inflated in
 * memory and passed to Assembly.Load, with symbols when a matching symbol resource exists. The
 * maps are filled once in the static constructor and only read afterwards, while nullCache is
 * shared across threads under nullCacheLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Holds full requested names (e.Name) that had no embedded resource. A hit makes
        /// ResolveAssembly return null at once, and entries are never removed.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Keys are lowercase simple names, optionally prefixed by a culture name and a dot, as
        /// built in ReadFromEmbeddedResources.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Only the costura entry has a symbol resource, so the other two assemblies load without
        /// symbols.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
        }

        static string CultureToString(CultureInfo culture)
        {
            // Mapping null to empty lets a neutral request match an assembly whose culture name is
            // empty, since the invariant culture's Name is empty.
            if (culture == null)
                return "";
            return culture.Name;
        }

        /// <summary>
        /// Matches by simple name and culture only, ignoring version and public key token, so a
        /// request for version 12 is satisfied by a loaded version 11 of the same name. Returns
        /// null when none match.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                    return assembly;
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            // Copies in fixed chunks until Read returns 0, which marks the end of the stream. A
            // short read just writes fewer bytes.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                destination.Write(buffer, 0, read);
        }

        static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            // A compressed resource is fully inflated into a MemoryStream rewound to 0, so the
            // caller gets a seekable stream with a known Length, which ReadStream relies on. The
            // resource and deflate streams are disposed before returning.
            if (fullName.EndsWith(".compressed"))
            {
                using (var arrStream = thisAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(arrStream, CompressionMode.Decompress))
                {
                    var ms = new MemoryStream();
                    CopyTo(deflateStream, ms);
                    ms.Position = 0;
                    return ms;
                }
            }
            return thisAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            // A name missing from the map yields null, which the caller treats as not embedded.
            if (resourceNames.TryGetValue(name, out resourceName))
                return LoadStream(resourceName);

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from Length and fills it with a single Read call.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the map key. For example, a neutral request for Newtonsoft.Json gives
            // newtonsoft.json, while a fr-FR satellite of Foo gives fr-FR.foo, with the culture
            // part left in its original case.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;

            byte[] assemblyData;
            // Without assembly data there is nothing to load, so a missing resource returns null
            // before symbols are looked up.
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                    return null;
                assemblyData = ReadStream(stream);
            }

            // Symbols are optional. They are looked up with the same key and, when present, passed
            // alongside the image.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbols = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbols);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // Checked first so that repeated requests for a name already known to be missing skip
            // parsing and resource lookups.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                    return null;
            }

            var name = new AssemblyName(e.Name);

            // An already-loaded match is returned ahead of embedded resources, so the same
            // assembly is not loaded a second time from bytes.
            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The name is cached before the retargetable fallback runs, so a later request
                    // for the same name returns null from the cache whatever Assembly.Load does
                    // here.
                    nullCache[e.Name] = true;
                }

                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Stays 0 until Attach first runs, then becomes 1. It is an int so it can be swapped
        /// atomically.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Exchange sets the flag and returns its prior value in one step, so only the first
            // call subscribes the handler, even when threads race.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}

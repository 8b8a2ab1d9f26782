using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Update
{
    class Program
    {
        static void Main(string[] args)
        {
            Thread.Sleep(1000);

            // The trailing backslash lets the folder and file names below be joined by plain
            // concatenation.
            string mainPath = Directory.GetCurrentDirectory() + @"\";

            string updatePath = mainPath + @"update\";
            string jsonPath = updatePath + "update.json";

            string text = File.ReadAllText(jsonPath, Encoding.UTF8);
            JObject jObject = (JObject)JsonConvert.DeserializeObject(text);
            JToken tiKu = jObject["TiKu"];
            string zipPath = updatePath + tiKu["zipFile"];

            if (File.Exists(zipPath) && tiKu["updated"].ToString() == "0")
            {
                using (ZipFile zipFile = new ZipFile(zipPath))
                {
                    string basePath = Path.GetFullPath(mainPath);
                    foreach (ZipEntry entry in zipFile.Entries)
                    {
                        // Each entry is resolved against the base folder, and the check below
                        // skips any entry that lands outside it. For example, "..\x.txt" resolves
                        // to the parent folder.
                        string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                        if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        entry.Extract(mainPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                    zipFile.Dispose();

                    // The flag is written before the zip is deleted, so a failed delete still
                    // leaves updated at 1 and no second extraction runs.
                    tiKu["updated"] = 1;
                    text = JsonConvert.SerializeObject(jObject);
                    File.WriteAllText(jsonPath, text, Encoding.UTF8);

                    File.Delete(zipPath);

                    Process.Start("TiKu.exe");
                }
            }
        }
    }
}

/*
 * Packs a procedure into a zip archive and unpacks one again. SaveZip writes the procedure as a
 * workflow.xml entry, plus each asset file it refers to under Workflow_Resources. ExtractZip
 * reverses this, writes workflow.xml out under the folder's name with a .mpw extension, and
 * returns that path.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Publishing
{
    static class Publish
    {
        /// <summary>
        /// Entry name shared by both methods, so the entry SaveZip writes is the one ExtractZip
        /// renames.
        /// </summary>
        private const string WORKFLOW_ZIP_NAME = "workflow.xml";

        /// <summary>
        /// Extracts into the folder destinationDirectory and renames the workflow.xml entry to the
        /// folder name plus ".mpw". For example, "C:\Jobs\Pump" gives "C:\Jobs\Pump\Pump.mpw",
        /// which is the returned path.
        /// </summary>
        public static string ExtractZip(Stream zipStream, string destinationDirectory)
        {
            var fileName = Path.GetFileName(destinationDirectory) + ".mpw";

            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
                // The resources subfolder is created only together with a new destination folder.
                Directory.CreateDirectory(Path.Combine(destinationDirectory, "Workflow_Resources"));
            }

            var destinationRoot = Path.GetFullPath(destinationDirectory);
            // The trailing separator makes the prefix test below match whole folder names, so a
            // sibling folder such as "Pump2" does not count as inside "Pump".
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }

            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    var fullFileName = Path.GetFullPath(Path.Combine(destinationDirectory, entry.FullName == WORKFLOW_ZIP_NAME ? fileName : entry.FullName));

                    // An entry whose resolved path leaves the destination, for example through
                    // "..\" segments, stops the extraction with an IOException; entries already
                    // written stay on disk.
                    if (!fullFileName.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Archive entry '" + entry.FullName + "' is outside the destination folder.");
                    }

                    //Directory might not exist if there's no file in it.
                    string directory = Path.GetDirectoryName(fullFileName);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // An existing file at the same path is replaced.
                    entry.ExtractToFile(fullFileName, overwrite: true);
                }
            }

            return Path.Combine(destinationDirectory, fileName);
        }

        public static void SaveZip(Procedure procToSave, string fileName)
        {
            // FileMode.Create empties any existing file at fileName.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                // The archive is opened with leaveOpen true, so it finishes writing before the
                // outer using block closes the file stream.
                using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
                {
                    ZipArchiveEntry entry = archive.CreateEntry(WORKFLOW_ZIP_NAME, CompressionLevel.Optimal);

                    using (Stream entryStream = entry.Open())
                    {
                        procToSave.SaveProcedure(entryStream);
                    }

                    // Distinct drops repeated asset names. Each name is resolved against the
                    // resource view model's folder, and names with no file there are skipped.
                    foreach (var resourceAsset in procToSave.FlattenAssets().Distinct())
                    {
                        var resourcePath = Path.Combine(Workspace.This.ResourceViewModel.DirectoryName, resourceAsset);

                        if (File.Exists(resourcePath))
                        {
                            // The entry keeps only the file name under Workflow_Resources, which
                            // matches the folder ExtractZip creates.
                            ZipArchiveEntry resourceEntry = archive.CreateEntry(Path.Combine("Workflow_Resources", Path.GetFileName(resourcePath)), CompressionLevel.Optimal);

                            using (Stream entryStream = resourceEntry.Open())
                            {
                                using (Stream source = File.OpenRead(resourcePath))
                                {
                                    // Copies the file in 1 KB chunks until Read returns 0.
                                    var buffer = new byte[1024];
                                    int bytesRead;

                                    while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        entryStream.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

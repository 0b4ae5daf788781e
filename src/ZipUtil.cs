using System;
using System.IO;
using System.Collections;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace AlphaControlAgent
{
    /// <summary>
    /// Zips and unzips with SharpZipLib; a password enables ZIP encryption on both sides.
    /// </summary>
    public static class ZipUtil
    {
        private static readonly LogHelper _logger = new LogHelper();

        /// <summary>
        ///  Zips the specified input folder path.
        /// </summary>
        /// <param name="inputFolderPath">The input folder path.</param>
        /// <param name="outputPathAndFile">The output path and file.</param>
        /// <param name="password">The password.</param>
        public static void ZipFiles(string inputFolderPath, string outputPathAndFile, string password)
        {
            ArrayList ar = GenerateFileList(inputFolderPath); // generate file list
            // Entry names are made relative to the parent of inputFolderPath, so they start with
            // the folder's own name; the +1 drops the separator.
            int trimLength = Directory.GetParent(inputFolderPath).ToString().Length;
            // find number of chars to remove     // from orginal file path
            trimLength += 1; //remove '\'

            FileStream ostream;

            // The archive is created inside the folder being zipped; an archive of the same name
            // left there by an earlier call is taken out of the file list.
            string outPath = inputFolderPath + Path.DirectorySeparatorChar + outputPathAndFile;
            ar.Remove(outPath);

            ZipOutputStream oZipStream = new ZipOutputStream(File.Create(outPath)); // create zip stream
            try
            {
                if (password != null && password != String.Empty)
                    oZipStream.Password = password;

                oZipStream.SetLevel(9); // maximum compression
                foreach (string Fil in ar) // for each file, generate a zipentry
                {
                    // Directory entries keep their trailing '/', which SharpZipLib treats as a
                    // directory entry.
                    ZipEntry oZipEntry = new ZipEntry(Fil.Remove(0, trimLength));
                    oZipStream.PutNextEntry(oZipEntry);

                    if (!Fil.EndsWith(@"/")) // if a file ends with '/' its a directory
                    {
                        ostream = File.OpenRead(Fil);
                        ostream.CopyTo(oZipStream);
                        ostream.Close();
                    }
                }
                oZipStream.Finish();
            }
            finally
            {
                oZipStream.Close();
            }
        }

        private static ArrayList GenerateFileList(string Dir)
        {
            ArrayList fils = new ArrayList();
            bool Empty = true;
            foreach (string file in Directory.GetFiles(Dir)) // add each file in directory
            {
                fils.Add(file);
                Empty = false;
            }

            if (Empty)
            {
                // An empty leaf folder is recorded as 'path/' so that it survives in the archive;
                // a folder that has subfolders gets its entries from the recursion instead.
                if (Directory.GetDirectories(Dir).Length == 0)
                // if directory is completely empty, add it
                {
                    fils.Add(Dir + @"/");
                }
            }

            foreach (string dirs in Directory.GetDirectories(Dir)) // recursive
            {
                foreach (object obj in GenerateFileList(dirs))
                {
                    fils.Add(obj);
                }
            }
            return fils; // return file list
        }

        /// <summary>
        ///  Unzips the specified zip path and file.
        /// </summary>
        /// <param name="zipPathAndFile">The zip path and file.</param>
        /// <param name="outputFolder">The output folder.</param>
        /// <param name="password">The password.</param>
        public static bool UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
        {
            try
            {
                // A global SharpZipLib setting, so it affects every later zip operation in the
                // process.
                ZipStrings.CodePage = Encoding.UTF8.CodePage; // Any file name that is not ASCII encoded will be reported as corrupt badly. This fixes it.

                using (ZipInputStream zipInput = new ZipInputStream(File.OpenRead(zipPathAndFile)))
                {
                    if (password != null && password != String.Empty)
                        zipInput.Password = password;

                    ZipEntry theEntry;
                    while ((theEntry = zipInput.GetNextEntry()) != null)
                    {
                        string directoryName = outputFolder;
                        // Entries with an empty file name (directories) are skipped; their folders
                        // are created when a file inside them is written.
                        string fileName = Path.GetFileName(theEntry.Name);

                        // create directory
                        if (directoryName != "")
                        {
                            Directory.CreateDirectory(directoryName);
                        }

                        if (fileName != String.Empty)
                        {
                            string fullFileName = directoryName + Path.DirectorySeparatorChar + theEntry.Name;
                            // Removes a space after a separator, so paths like "out\ name" become
                            // "out\name"; basePath gets the same treatment so the comparison below
                            // matches.
                            fullFileName = fullFileName.Replace("\\ ", "\\");

                            string basePath = Path.GetFullPath((directoryName + Path.DirectorySeparatorChar).Replace("\\ ", "\\"));
                            // Rejects entries whose resolved path leaves outputFolder, for example
                            // names containing "..".
                            if (!Path.GetFullPath(fullFileName).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                            {
                                _logger.ErrorException("UnzipFiles", new IOException("Zip entry is outside of the output folder: " + theEntry.Name));
                                continue;
                            }

                            string fullDirectoryPath = Path.GetDirectoryName(fullFileName);
                            if (!Directory.Exists(fullDirectoryPath)) Directory.CreateDirectory(fullDirectoryPath);

                            using (FileStream fileStream = File.Create(fullFileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = zipInput.Read(data, 0, data.Length);

                                    if (size > 0)
                                    {
                                        fileStream.Write(data, 0, size);
                                    }

                                    else
                                    {
                                        break;
                                    }
                                }
                                fileStream.Close();
                            }
                        }
                    }
                }

                // Reached only if every entry was read without exception; rejected entries do not
                // count as failure.
                if (deleteZipFile) File.Delete(zipPathAndFile);
            }
            catch (Exception ex)
            {
                _logger.ErrorException("UnzipFiles", ex);

                if (Directory.Exists(outputFolder))
                {
                    try
                    {
                        // The non-recursive Delete succeeds only when the folder is empty, so
                        // partly extracted output normally remains.
                        Directory.Delete(outputFolder);
                    }
                    catch
                    {
                    } // delete if cant - at least we tried 
                }
                return false;
            }
            return true;
        }

    }
}

using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Add.ImageTransferCli.Logic
{
    /// <summary>
    /// This class contains different functions for zip files.
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// This method creates a directory.
        /// </summary>
        /// <param name="directoryName">The directory to create. If string is empty a directory will be created in the temporal folder.</param>
        /// <returns>The new folder path.</returns>
        public static string CreateDirectory(string directoryName)
        {
            // if the folder name is not empty
            if (!String.IsNullOrEmpty(directoryName))
            {
                // create the directory
                Directory.CreateDirectory(directoryName);
            }
            else
            {
                // use random name
                directoryName = "unzip_tmp_" + Path.GetRandomFileName();

                // we need to make sure that there isn't
                // another directory with this name
                directoryName = Directory.CreateDirectory(
                    Path.Combine(Path.GetTempPath(), directoryName)).FullName;
            }

            // The temp branch returns a full path. A given name is returned exactly as passed,
            // even if it is relative. Directory.CreateDirectory does not fail when the folder
            // already exists.
            return directoryName;
        }

        /// <summary>
        /// This method extracts all files from a zip file and optinally deletes the zip file.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file which contents need to be extracted.</param>
        /// <param name="outputFolder">The new folder for the files.</param>
        /// <param name="password">The password for the zip file.</param>
        /// <param name="deleteZipFile">True for deleting the zip file after the extraction.</param>
        public static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
        {
            // if the folder is not valid
            if (String.IsNullOrEmpty(outputFolder))
            {
                // dont do any thing
                return;
            }

            // open the file
            using (ZipInputStream stream = new ZipInputStream(File.OpenRead(zipPathAndFile)))
            {
                // set the password
                stream.Password = password;

                // we have to extract the files
                ZipEntry entry;

                // variable fo the folder
                string currentFolder = outputFolder;

                // while there are more entries
                while ((entry = stream.GetNextEntry()) != null)
                {
                    // if the entry is not a directory
                    if (!String.IsNullOrEmpty(Path.GetFileName(entry.Name)))
                    {
                        // build the output path for the file
                        string output = GetEntryOutputPath(currentFolder, entry.Name);

                        // skip entries that would end up outside the output folder
                        if (output == null)
                        {
                            // Escaping entries are skipped without notice and extraction goes on
                            // with the rest. If deleteZipFile is true, the zip is still deleted
                            // afterwards.
                            continue;
                        }

                        // create the folder
                        Directory.CreateDirectory(Path.GetDirectoryName(output));

                        // extract and write the file
                        using (FileStream streamWriter = File.Create(output))
                        {
                            // variables for reading the stream
                            int readLength = 2048;
                            // The buffer holds 2048 bytes. Read returns 0 at the end of the
                            // current entry, so each file gets only its own entry's data.
                            byte[] data = new byte[readLength];

                            // read the stream
                            readLength = stream.Read(data, 0, data.Length);

                            // while the steam has length
                            while (readLength > 0)
                            {
                                // write the file
                                streamWriter.Write(data, 0, readLength);

                                // read the rest of the stream
                                readLength = stream.Read(data, 0, data.Length);
                            }
                        }
                    }
                }
            }

            // if we have to delete the zip file
            if (deleteZipFile)
            {
                // delete it
                File.Delete(zipPathAndFile);
            }
        }

        /// <summary>
        /// This method unzip only the file with the name sent as parameter.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file which contents need to be extracted.</param>
        /// <param name="outputFolder">The new folder for the files.</param>
        /// <param name="password">The password for the zip file.</param>
        /// <param name="fileName">The file name to extract.</param>
        /// <returns><c>true</c> if the zip file had the file, <c>false</c> otherwise.</returns>
        public static bool UnZipFiles(string zipPathAndFile, string outputFolder, string password, string fileName)
        {
            // if the folder is not valid
            if (String.IsNullOrEmpty(outputFolder))
            {
                // dont do any thing
                return false;
            }

            // open the file
            using (ZipInputStream stream = new ZipInputStream(File.OpenRead(zipPathAndFile)))
            {
                // set the password
                stream.Password = password;

                // we have to extract the files
                ZipEntry entry;

                // while there are more entries
                while ((entry = stream.GetNextEntry()) != null)
                {
                    // get the file name
                    string entryFileName = Path.GetFileName(entry.Name);

                    // if there is a file name and it is the right
                    if (!String.IsNullOrEmpty(entryFileName) && (entryFileName.ToLower()).CompareTo(fileName.ToLower()) == 0)
                    {
                        // build the output path for the file
                        string output = GetEntryOutputPath(outputFolder, entry.Name);

                        // skip entries that would end up outside the output folder
                        if (output == null)
                        {
                            // A matching name that escapes the folder is skipped. The search
                            // continues, so a later entry with the same file name can still be
                            // extracted.
                            continue;
                        }

                        // create the folder
                        Directory.CreateDirectory(Path.GetDirectoryName(output));

                        // extract and write the file
                        using (FileStream streamWriter = File.Create(output))
                        {
                            // variables for reading the stream
                            int readLength = 2048;
                            // Same 2048-byte loop as above; it stops at the end of this entry's
                            // data.
                            byte[] data = new byte[readLength];

                            // read the stream
                            readLength = stream.Read(data, 0, data.Length);

                            // while the steam has length
                            while (readLength > 0)
                            {
                                // write the file
                                streamWriter.Write(data, 0, readLength);

                                // read the rest of the stream
                                readLength = stream.Read(data, 0, data.Length);
                            }
                        }

                        // the file was found and ok
                        return true;
                    }
                }

                // Returns false when no entry's file-name part matches, case-insensitively, or
                // when every match escaped the folder. Otherwise only the first acceptable match
                // is written, and the method returns true at once. Directory parts are ignored
                // when matching, so "a/Photo.JPG" matches "photo.jpg".
                return false;
            }
        }

        /// <summary>
        /// Builds the full output path of a zip entry, or returns null if it lies outside the folder.
        /// </summary>
        private static string GetEntryOutputPath(string folder, string entryName)
        {
            // Trailing separators are trimmed and exactly one is added, so the prefix test cannot
            // match a sibling folder. For example, with folder "C:\out" the base is "C:\out\", and
            // the entry "..\outx\a.txt" resolves to "C:\outx\a.txt". That path does not start with
            // the base, so the method returns null.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments before the check. If entryName is rooted,
            // Path.Combine returns it unchanged, so absolute entry names are accepted only when
            // they already lie under the base.
            string output = Path.GetFullPath(Path.Combine(basePath, entryName));
            // The comparison ignores case. A path that differs from the base only in letter case
            // counts as inside.
            return output.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? output : null;
        }

        /// <summary>
        /// This method gets all files name inside a zip file.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file to get the files from.</param>
        /// <returns>The list of file names.</returns>
        public static string[] GetFilesName(string zipPathAndFile)
        {
            // No validator is passed, so every entry name is listed.
            return GetFilesName(zipPathAndFile, String.Empty);
        }

        /// <summary>
        /// This method gets all files name inside a zip file.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file to get the files from.</param>
        /// <param name="validator">Valiator method.</param>
        /// <returns>The list of file names.</returns>
        public static string[] GetFilesName(string zipPathAndFile, Func<Stream, Boolean> validator)
        {
            // The password is null here, and only entries the validator accepts are listed.
            return GetFilesName(zipPathAndFile, null, validator);
        }

        /// <summary>
        /// This method gets all files name inside a zip file.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file to get the files from.</param>
        /// <param name="password">The password for the zip file.</param>
        /// <returns>The list of file names.</returns>
        public static string[] GetFilesName(string zipPathAndFile, string password)
        {
            return GetFilesName(zipPathAndFile, password, null);
        }

        /// <summary>
        /// This method gets all files name inside a zip file.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file to get the files from.</param>
        /// <param name="password">The password for the zip file.</param>
        /// <param name="validator">Valiator method.</param>
        /// <returns>The list of file names.</returns>
        public static string[] GetFilesName(string zipPathAndFile, string password, Func<Stream, Boolean> validator)
        {
            // create the list
            List<string> list = new List<string>();

            // check if the file exists
            if (File.Exists(zipPathAndFile))
            {
                // open the file
                using (ZipInputStream stream = new ZipInputStream(File.OpenRead(zipPathAndFile)))
                {
                    // set the password
                    stream.Password = password;

                    // get the entry
                    ZipEntry entry = stream.GetNextEntry();

                    // Directory entries are listed too, and names are full entry paths, not just
                    // file names. The validator receives the stream at the start of the entry's
                    // data. Whatever it reads is consumed, and GetNextEntry then moves past the
                    // rest. A rejected entry is only left out of the list.
                    while (entry != null)
                    {
                        // if there is no validator or the file is valid
                        if (validator == null || validator(stream))
                        {
                            // add the file name to the list
                            list.Add(entry.Name);
                        }

                        // get the next entry
                        entry = stream.GetNextEntry();
                    }
                }
            }

            // An empty array is returned when the zip file does not exist.
            return list.ToArray();
        }

        /// <summary>
        /// This method gets a binary file from the zip.
        /// </summary>
        /// <param name="zipPathAndFile">The zip file.</param>
        /// <param name="password">The password.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>The binary file.</returns>
        public static byte[] GetFileByte(string zipPathAndFile, string password, string fileName)
        {
            // if filename is null throw argument exception
            if (String.IsNullOrEmpty(fileName))
            {
                // An empty name is also rejected with ArgumentNullException, not only null.
                throw new ArgumentNullException("fileName");
            }

            // variable to return the byte array
            byte[] result = null;

            // check if the file exists
            if (File.Exists(zipPathAndFile))
            {
                // open the file
                using (ZipInputStream stream = new ZipInputStream(File.OpenRead(zipPathAndFile)))
                {
                    // set the password
                    stream.Password = password;

                    // get the entry
                    ZipEntry entry = stream.GetNextEntry();

                    // while there are entries
                    while (entry != null)
                    {
                        // if the file names are equal
                        if ((entry.Name.ToLower()).CompareTo(fileName.ToLower()) == 0)
                        {
                            // if the file can be decompressed
                            if (stream.CanDecompressEntry)
                            {
                                // create byte array
                                result = new byte[stream.Length];

                                // read the file data
                                stream.Read(result, 0, (int)stream.Length);
                            }

                            // return the results
                            return result;
                        }

                        // get the next entry
                        entry = stream.GetNextEntry();
                    }
                }
            }

            // The result is null when the zip file does not exist or no entry matches. Matching
            // compares the full entry name, including folders, case-insensitively. A matching
            // entry that cannot be decompressed also yields null, and the search stops at the
            // first match.
            return result;
        }
    }
}

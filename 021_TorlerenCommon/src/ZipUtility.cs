namespace Torleren.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Xceed.Compression;
    using Xceed.FileSystem;
    using Xceed.Zip;

    /// <summary>Utility class containing convenient methods for perfoming zip operations on files and folders.</summary>
    public static class ZipUtility
    {
        private const CompressionMethod compressionMethod = CompressionMethod.Deflated;

        /// <summary>Creates a zip file from the specified source folder or file and returns its contents.</summary>
        /// <param name="source">The source folder to zip.</param>
        /// <param name="fileMask">The file mask.</param>
        /// <param name="recursive">When true performs a recursive operation.</param>
        /// <param name="password">The password.</param>
        /// <returns>The bytes of the zip file.</returns>
        public static byte[] AddFilesToZip (string source, string fileMask, bool recursive, string password)
        {
            // Set on every call so each public entry point licenses the library before creating
            // any archive objects.
            Licenser.LicenseKey = "YOUR-XCEED-ZIP-LICENSE-KEY";

            // Throws NullReferenceException rather than ArgumentException when source is null.
            if (source.Length == 0)
            {
                throw new ArgumentException ("You must specify a source folder from which files will be added to the zip file.", "source");
            }

            // Use try so memory can be cleaned up in all cases
            byte[] result;
            try
            {
                // Memory shall be used as a cache device for temporarily storing the file contents before we pass it around via xml node
                MemoryFile memoryFile = new MemoryFile ();
                memoryFile.Create ();

                ZipArchive zip = new ZipArchive (memoryFile);
                 
                // Sets the defaults for the compression method
                zip.DefaultCompressionMethod = Xceed.Compression.CompressionMethod.Deflated;
                zip.DefaultEncryptionPassword = password;

                if (Directory.Exists (source))
                {
                    DiskFolder diskFolder = new DiskFolder (source);
                    // The true argument overwrites entries of the same name; fileMask limits which
                    // files are taken.
                    diskFolder.CopyFilesTo (zip, recursive, true, fileMask);
                }
                else if (File.Exists (source))
                {
                    DiskFile diskFile = new DiskFile (source);
                    diskFile.CopyTo (zip, true);
                }
                else
                {
                    throw new ArgumentException ("The source either a file or directory doesn't exist on disk.");
                }

                // Write the memory file into the byte array.
                Stream stream = zip.ZipFile.OpenRead ();
                result = new byte[stream.Length];
                // A single Read is assumed to fill the whole buffer; the cast limits archives to
                // int-sized lengths.
                stream.Read(result, 0, (int)stream.Length);

                //Close the stream
                stream.Close ();

                // Delete the memory file
                memoryFile.Delete ();
            }
            catch (Exception err)
            {
                // The original exception type and stack are replaced by a plain Exception carrying
                // only the message and source.
                Exception newError = new Exception (err.Message);
                newError.Source = err.Source;

                throw newError;
            }

            return result;
        }

        /// <summary>Extracts the specified zip file bytes to the specified location.</summary>
        /// <param name="zipFileBytes">The byte array of the zip file.</param>
        /// <param name="location">The location to extract the data to.</param>
        /// <param name="recursive">When true performs a recursive operation.</param>
        /// <param name="password">The password.</param>
        /// <param name="locationIsAPath">When true the location parameter should be treated 
        /// as a path, otherwise the location parameter should be regarded as a path including the desired file name</param>
        public static void ExtractZip (byte[] zipFileBytes, string location, bool recursive, string password, bool locationIsAPath)
        {
            Licenser.LicenseKey = "YOUR-XCEED-ZIP-LICENSE-KEY";

            try
            {
                MemoryFile memoryFile = new MemoryFile ();
                memoryFile.Create ();

                // Get the stream referencing the file and write the zip file bytes to the stream.
                Stream stream = memoryFile.OpenWrite (true);
                // Throws if zipFileBytes is null, which the catch below rewraps.
                stream.Write (zipFileBytes, 0, zipFileBytes.Length);
                stream.Flush ();
                stream.Close ();

                // The file is always complete because we wrote the whole stream to memory.
                ZipArchive memoryZip = new ZipArchive (memoryFile);
             
                // Sets the password used to decrypt the archive
                memoryZip.DefaultDecryptionPassword = password;

                if (locationIsAPath)
                {
                    // Check directories exists and create if necessary
                    DiskFolder outputLocation = new DiskFolder (location);

                    if (!outputLocation.Exists)
                    {
                        outputLocation.Create ();
                    }

                    // Every entry is checked before any file is written, so an archive with one
                    // escaping entry extracts nothing.
                    ensureEntriesWithinFolder (memoryZip, location, recursive);

                    memoryZip.CopyFilesTo (outputLocation, recursive, true, null);
                }
                else
                {
                    // Only the folder part of location is used; the file-name part does not rename
                    // the extracted files.
                    DiskFolder tempDir = new DiskFolder (Path.GetDirectoryName (location));

                    if (!tempDir.Exists)
                    {
                        tempDir.Create ();
                    }

                    ensureEntriesWithinFolder (memoryZip, Path.GetDirectoryName (location), recursive);

                    memoryZip.CopyFilesTo (tempDir, recursive, true, null);
                }

                memoryFile.Delete ();
            }
            catch (Exception err)
            {
                Exception newError = new Exception (err.Message);
                newError.Source = err.Source;

                throw newError;
            }
        }

        private static void ensureEntriesWithinFolder (ZipArchive zip, string folder, bool recursive)
        {
            // An empty folder means the current directory; the trailing separator stops a sibling
            // such as "C:\out2" matching a base of "C:\out".
            string basePath = Path.GetFullPath (String.IsNullOrEmpty (folder) ? "." : folder)
                .TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (AbstractFile file in zip.GetFiles (recursive))
            {
                // Leading slashes are stripped so Path.Combine cannot treat an entry name as
                // rooted and discard the base.
                string relativeName = file.FullName.TrimStart ('\\', '/');
                // GetFullPath collapses ".." segments, so an entry like "..\x.txt" resolves
                // outside the base and fails the check below.
                string targetPath = Path.GetFullPath (Path.Combine (basePath, relativeName));

                // Case-insensitive because Windows paths are compared without case.
                if (!targetPath.StartsWith (basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException (String.Format ("The zip entry '{0}' would be extracted outside of '{1}'.", file.FullName, basePath));
                }
            }
        }
    }
}

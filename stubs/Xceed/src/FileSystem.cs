// Stand-in for the Xceed FileSystem classes (commercial, not served) that 021's ZipUtility calls:
// files and folders in memory, on disk and (ZipArchive, Zip.cs) inside a zip archive.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xceed.FileSystem
{
    /// <summary>A file whose content can be read and written as a stream.</summary>
    public abstract class AbstractFile
    {
        /// <summary>The full name of the file within its folder or archive.</summary>
        public abstract string FullName { get; }

        public abstract Stream OpenRead();

        public abstract Stream OpenWrite(bool overwrite);

        /// <summary>Copies this file into the destination folder under its own name.</summary>
        public void CopyTo(AbstractFolder destinationFolder, bool replaceExistingFiles)
        {
            destinationFolder.WriteFiles(new[] { new KeyValuePair<string, AbstractFile>(Path.GetFileName(FullName), this) }, replaceExistingFiles);
        }
    }

    /// <summary>A folder holding files, possibly in sub-folders.</summary>
    public abstract class AbstractFolder
    {
        /// <summary>The files of the folder matching the mask, keyed by their path relative to the folder ('/' separated).</summary>
        protected internal abstract IEnumerable<KeyValuePair<string, AbstractFile>> ListFiles(bool recursive, string fileMask);

        /// <summary>Writes the given files into the folder under their relative paths.</summary>
        protected internal abstract void WriteFiles(IEnumerable<KeyValuePair<string, AbstractFile>> files, bool replaceExistingFiles);

        /// <summary>Copies the files matching the mask (null: all files) into the destination folder.</summary>
        public void CopyFilesTo(AbstractFolder destinationFolder, bool recursive, bool replaceExistingFiles, string fileMask)
        {
            destinationFolder.WriteFiles(new List<KeyValuePair<string, AbstractFile>>(ListFiles(recursive, fileMask)), replaceExistingFiles);
        }

        public AbstractFile[] GetFiles(bool recursive)
        {
            List<AbstractFile> files = new List<AbstractFile>();
            foreach (KeyValuePair<string, AbstractFile> file in ListFiles(recursive, null))
            {
                files.Add(file.Value);
            }
            return files.ToArray();
        }
    }

    /// <summary>A file held in memory.</summary>
    public class MemoryFile : AbstractFile
    {
        private byte[] data;

        public override string FullName { get { return "memory"; } }

        public void Create()
        {
            data = new byte[0];
        }

        public void Delete()
        {
            data = null;
        }

        public override Stream OpenRead()
        {
            if (data == null)
            {
                throw new FileNotFoundException("The memory file does not exist.");
            }
            return new MemoryStream(data, false);
        }

        public override Stream OpenWrite(bool overwrite)
        {
            return new CommitStream(this, overwrite || data == null ? new byte[0] : data);
        }

        /// <summary>Writes into memory and becomes the file's content when closed.</summary>
        private sealed class CommitStream : MemoryStream
        {
            private MemoryFile file;

            public CommitStream(MemoryFile file, byte[] initial)
            {
                this.file = file;
                Write(initial, 0, initial.Length);
            }

            protected override void Dispose(bool disposing)
            {
                if (file != null)
                {
                    file.data = ToArray();
                    file = null;
                }
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>A file on disk.</summary>
    public class DiskFile : AbstractFile
    {
        private readonly string path;

        public DiskFile(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        public override string FullName { get { return path; } }

        public override Stream OpenRead()
        {
            return File.OpenRead(path);
        }

        public override Stream OpenWrite(bool overwrite)
        {
            return new FileStream(path, overwrite ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write);
        }
    }

    /// <summary>A folder on disk.</summary>
    public class DiskFolder : AbstractFolder
    {
        private readonly string path;

        public DiskFolder(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        public bool Exists { get { return Directory.Exists(path); } }

        public void Create()
        {
            Directory.CreateDirectory(path);
        }

        protected internal override IEnumerable<KeyValuePair<string, AbstractFile>> ListFiles(bool recursive, string fileMask)
        {
            string root = path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(path, String.IsNullOrEmpty(fileMask) ? "*" : fileMask,
                recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                yield return new KeyValuePair<string, AbstractFile>(file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'), new DiskFile(file));
            }
        }

        protected internal override void WriteFiles(IEnumerable<KeyValuePair<string, AbstractFile>> files, bool replaceExistingFiles)
        {
            foreach (KeyValuePair<string, AbstractFile> file in files)
            {
                string target = Path.Combine(path, file.Key.Replace('/', Path.DirectorySeparatorChar));
                if (File.Exists(target) && !replaceExistingFiles)
                {
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (Stream source = file.Value.OpenRead())
                using (Stream destination = File.Create(target))
                {
                    source.CopyTo(destination);
                }
            }
        }
    }
}

// Stand-in for Xceed Zip and Xceed Compression (commercial, not served): the members that 021's
// ZipUtility and CompressStringHelper call. The zip work is handed to DotNetZip, the compressed
// stream to its Deflate stream. Licence keys are accepted and not checked.
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;
using Xceed.FileSystem;

namespace Xceed.Compression
{
    /// <summary>How files are compressed in an archive.</summary>
    public enum CompressionMethod
    {
        Stored = 0,
        Deflated = 8
    }
}

namespace Xceed.Compression.Formats
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>Compresses what is written to it into the inner stream, and decompresses what is read from it.</summary>
    public class XceedCompressedStream : Stream
    {
        private readonly Stream inner;
        private DeflateStream deflate;

        public XceedCompressedStream(Stream inner)
        {
            this.inner = inner;
        }

        private DeflateStream Deflate(CompressionMode mode)
        {
            if (deflate == null)
            {
                deflate = new DeflateStream(inner, mode, true);
            }
            return deflate;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Deflate(CompressionMode.Decompress).Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Deflate(CompressionMode.Compress).Write(buffer, offset, count);
        }

        public override void Flush()
        {
            if (deflate != null)
            {
                deflate.Flush();
            }
        }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (deflate != null)
                {
                    deflate.Dispose();
                }
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace Xceed.Zip
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>A zip archive kept in a file; files copied into it are written back to that file at once.</summary>
    public class ZipArchive : AbstractFolder
    {
        private readonly AbstractFile zipFile;

        public ZipArchive(AbstractFile zipFile)
        {
            this.zipFile = zipFile;
            DefaultCompressionMethod = Xceed.Compression.CompressionMethod.Deflated;
        }

        public AbstractFile ZipFile { get { return zipFile; } }

        public Xceed.Compression.CompressionMethod DefaultCompressionMethod { get; set; }

        public string DefaultEncryptionPassword { get; set; }

        public string DefaultDecryptionPassword { get; set; }

        private Ionic.Zip.ZipFile Open()
        {
            byte[] bytes;
            using (Stream stream = zipFile.OpenRead())
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                bytes = copy.ToArray();
            }
            return bytes.Length == 0 ? new Ionic.Zip.ZipFile() : Ionic.Zip.ZipFile.Read(new MemoryStream(bytes));
        }

        // The callers copy whole archives out, so no file mask is applied to entries.
        protected internal override IEnumerable<KeyValuePair<string, AbstractFile>> ListFiles(bool recursive, string fileMask)
        {
            List<KeyValuePair<string, AbstractFile>> files = new List<KeyValuePair<string, AbstractFile>>();
            using (Ionic.Zip.ZipFile zip = Open())
            {
                foreach (ZipEntry entry in zip.Entries)
                {
                    string name = entry.FileName.TrimStart('/');
                    if (entry.IsDirectory || (!recursive && name.IndexOf('/') >= 0))
                    {
                        continue;
                    }
                    MemoryStream content = new MemoryStream();
                    entry.ExtractWithPassword(content, DefaultDecryptionPassword);
                    files.Add(new KeyValuePair<string, AbstractFile>(name, new ZippedFile(name, content.ToArray())));
                }
            }
            return files;
        }

        protected internal override void WriteFiles(IEnumerable<KeyValuePair<string, AbstractFile>> files, bool replaceExistingFiles)
        {
            using (Ionic.Zip.ZipFile zip = Open())
            {
                zip.CompressionMethod = DefaultCompressionMethod == Xceed.Compression.CompressionMethod.Stored
                    ? Ionic.Zip.CompressionMethod.None : Ionic.Zip.CompressionMethod.Deflate;
                zip.Password = String.IsNullOrEmpty(DefaultEncryptionPassword) ? null : DefaultEncryptionPassword;
                foreach (KeyValuePair<string, AbstractFile> file in files)
                {
                    if (zip.ContainsEntry(file.Key))
                    {
                        if (!replaceExistingFiles)
                        {
                            continue;
                        }
                        zip.RemoveEntry(file.Key);
                    }
                    using (Stream source = file.Value.OpenRead())
                    using (MemoryStream content = new MemoryStream())
                    {
                        source.CopyTo(content);
                        zip.AddEntry(file.Key, content.ToArray());
                    }
                }
                using (Stream target = zipFile.OpenWrite(true))
                {
                    zip.Save(target);
                }
            }
        }

        /// <summary>A file read from the archive.</summary>
        private sealed class ZippedFile : AbstractFile
        {
            private readonly string name;
            private readonly byte[] content;

            public ZippedFile(string name, byte[] content)
            {
                this.name = name;
                this.content = content;
            }

            public override string FullName { get { return name; } }
            public override Stream OpenRead() { return new MemoryStream(content, false); }
            public override Stream OpenWrite(bool overwrite) { throw new NotSupportedException(); }
        }
    }
}

/*
 * Defines the abstract base for virtual files and a wrapper that keeps the start of another file
 * in memory. By default, the base can neither read nor write: CanRead and CanWrite are false, Read
 * and Write throw NotSupportedException, and Dates reports times relative to now and ignores
 * assignment. DokanCachedReadFile reads up to cacheSize bytes from its target once, when it is
 * constructed. Reads that start inside that prefix are served from memory and the rest are
 * forwarded, while writes go to the target and also update the cached copy.
 */
using System;
using System.IO;
using System.Linq;
using CueMounter.DokanStructure;

namespace CueMounter.DokanStructure
{
    public abstract class DokanFile : IBinaryProvider, IDisposable
    {
        public string Name { get; set; }

        /// <summary>
        /// Abstract because every file must report a size; DokanDirectoryOperations both lists it
        /// and, through SetEndOfFile, sets it.
        /// </summary>
        public abstract long Length { get; set; }

        public virtual bool CanRead { get { return false; } }

        public virtual long Read(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            throw new NotSupportedException();
        }

        public virtual bool CanWrite { get { return false; } }

        public virtual FileAttributes Attributes { get { return System.IO.FileAttributes.Normal; } }
        public virtual DokanFileDates Dates
        {
            get
            {
                var now = DateTime.Now;
                var oneHourAgo = DateTime.Now.Subtract(TimeSpan.FromHours(1));
                return new DokanFileDates(oneHourAgo, now, now);
            }
            set { }
        }

        public virtual long Write(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            throw new NotSupportedException();
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Wraps another DokanFile and takes ownership of it: disposing the wrapper disposes the
    /// target.
    /// </summary>
    public class DokanCachedReadFile : DokanFile
    {
        DokanFile Target;
        byte[] Cache;

        public DokanCachedReadFile(DokanFile target, long cacheSize)
        {
            this.Name = target.Name;
            this.Target = target;
            // The cache is never larger than the file; a 300 KB target with a 1 MiB cacheSize gets
            // a 300 KB cache. Construction throws EndOfStreamException if the target returns fewer
            // bytes than that.
            cacheSize = Math.Min(target.Length, cacheSize);
            this.Cache = new byte[cacheSize];
            long count = target.Read(0, Cache, 0, cacheSize);
            if (count != cacheSize)
                throw new EndOfStreamException();
        }

        public override void Dispose()
        {
            Target.Dispose();
        }

        public override long Length
        {
            get
            {
                return Target.Length;
            }
            set
            {
                Target.Length = value;
            }
        }
        public override bool CanRead
        {
            get
            {
                return Target.CanRead;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return Target.CanWrite;
            }
        }

        public override long Read(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            long bytesRead = 0;
            if (fileOffset < Cache.Length)
            {
                // The cast to int cannot lose anything, since the value is bounded by the array
                // length. For a 1,048,576-byte cache, a 4,096-byte read at offset 1,048,000 takes
                // 576 bytes from memory and the remaining 3,520 from the target at offset
                // 1,048,576.
                int bytes = (int)Math.Min(Cache.Length - fileOffset, length);
                Array.Copy(Cache, fileOffset, buffer, bufferOffset, bytes);
                fileOffset += bytes;
                bufferOffset += bytes;
                length -= bytes;
                bytesRead += bytes;
            }
            if (length > 0)
            {
                // The result adds whatever the target returns, so a short read from the target
                // shortens the total.
                bytesRead += Target.Read(fileOffset, buffer, bufferOffset, length);
            }
            return bytesRead;
        }

        /// <summary>
        /// The written bytes that fall within Cache are copied there too, so reads see them.
        /// </summary>
        public override long Write(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            long written = Target.Write(fileOffset, buffer, bufferOffset, length);
            if (fileOffset < Cache.Length)
                Array.Copy(buffer, bufferOffset, Cache, fileOffset, Math.Min(Cache.Length - fileOffset, written));
            return written;
        }
    }
}

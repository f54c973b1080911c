/*
 * Declares an abstract contract for remote file storage, plus several helpers. SegmentCursor walks
 * a singly linked chain of SessionContext segments and appends new ones at the tail when needed.
 * StreamDecoder skips a short header, reads a flag byte, and returns the remaining bytes.
 * Depending on the flags, those bytes are first DES-decrypted, then deflate-decompressed, or both
 * in that order. DataReadyEventArgs carries a payload and its checksum to handlers.
 * ArchiveException reports failures with a numeric code and a text detail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace App.Archive {
    /// <summary>
    /// Subclasses implement one storage protocol behind this surface, which covers directory
    /// navigation, a connect and disconnect session, transfers and per-file metadata.
    /// </summary>
    public abstract class StorageBackend
    {

        /// <summary>
        /// Receives a single text line for the subscriber's log.
        /// </summary>
        public delegate void LogHandler(string s);

        /// <summary>
        /// Reports transfer progress as bytes done, total bytes and current throughput.
        /// </summary>
        public delegate void ProgressHandler(long position, long total, long bytespersecond);

        /// <summary>
        /// Holds the timeout from Constants when no SetTimeout call overrides it; the unit is
        /// whatever implementations assume.
        /// </summary>
        public int DefaultTimeout = Constants.GetInt(17939);

        /// <summary>
        /// Both callbacks are plain public delegate fields, so callers assign them directly and
        /// implementations must tolerate them being null.
        /// </summary>
        public LogHandler LogMessage;
        public ProgressHandler Progress;

        public abstract void CreateDirectory(string path);

        public abstract void RemoveDirectory(string path);

        public abstract void ChangeDirectory(string path);

        public abstract bool DirectoryExists(string path);

        public abstract List<string> ListDirectories(string mask = "");

        /// <summary>
        /// Returns whether the login succeeded; option passes an extra, implementation-specific
        /// setting and defaults to null.
        /// </summary>
        public abstract bool Authenticate(string host, string user, string password, string option = null);

        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract void SetTimeout(int seconds);

        /// <summary>
        /// remotePath and modifiedTime are optional; implementations decide the target name and
        /// whether a timestamp is applied when they are omitted.
        /// </summary>
        public abstract void Upload(string localPath, string remotePath = null, DateTime? modifiedTime = null);

        public abstract void Download(string remotePath, string localPath = null, DateTime? modifiedTime = null);

        public abstract void SetRetryCount(int count);

        public abstract bool Exists(string fileName);

        public abstract void Delete(string fileName);

        public abstract long GetSize(string fileName);

        public abstract void Rename(string fileName, string newName);

        public abstract DateTime GetModifiedTime(string fileName);

        public abstract void SetModifiedTime(string fileName, DateTime time);

        public abstract List<string> ListFiles(string mask = "");

        public abstract string GetCurrentDirectory();
    }

    public partial class SegmentCursor
    {

        /// <summary>
        /// Moves the head to the next segment in the chain and returns it, moving the cursor along
        /// with it. If the head is the last segment, it returns a fresh CreateSegment result
        /// instead. In that case the segment is neither linked into the chain nor made the head.
        /// </summary>
        public SessionContext AdvanceHead()
        {
            SessionContext result;
            if (this.activeState.Next == null)
            {
                result = this.CreateSegment();
            }
            else
            {
                this.cursor = (this.activeState = this.activeState.Next);
                result = this.activeState;
            }
            return result;
        }

        /// <summary>
        /// Steps the cursor forward at least once, appending new segments at the tail as it goes.
        /// It stops at the first segment whose Count does not exceed the Constants threshold, so
        /// the returned segment always has room by that measure.
        /// </summary>
        public SessionContext SeekNextSegment()
        {
            do
            {
                if (this.cursor.Next == null)
                {
                    this.cursor.Next = this.CreateSegment();
                }
                this.cursor = this.cursor.Next;
            }
            while (this.cursor.Count > Constants.GetInt(17559));
            return this.cursor;
        }

        /// <summary>
        /// Rewinds the scanning cursor to the head, so the next SeekNextSegment starts searching
        /// just after activeState.
        /// </summary>
        public void ResetCursor()
        {
            this.cursor = this.activeState;
        }

        /// <summary>
        /// Restores the position saved in scanState. The offset is reset and advanced once before
        /// flags, column and blockSize are copied back, so that Advance cannot overwrite the
        /// restored values. The loop then replays Advance once per step from the start index up to
        /// bufferLength. With a start of s, a step of k and a bufferLength of n, that is ceil((n -
        /// s) / k) calls when n &gt; s, and none otherwise.
        /// </summary>
        private void CopyStateFrom()
        {
            this.Session.Offset = this.scanState.startOffset;
            this.Advance();
            this.flags = this.scanState.flags;
            this.column = this.scanState.column;
            this.blockSize = this.scanState.blockSize;
            int index = Constants.GetInt(17551);
            while (index < this.bufferLength)
            {
                this.Advance();
                index += Constants.GetInt(17555);
            }
        }

    }

    /// <summary>
    /// Passes a payload and its checksum to handlers; the arrays are stored by reference, not
    /// copied.
    /// </summary>
    internal class DataReadyEventArgs : EventArgs
    {

        internal DataReadyEventArgs(byte[] PayloadBytes, byte[] ChecksumBytes)
        {
            this.PayloadBytes = PayloadBytes;
            this.ChecksumBytes = ChecksumBytes;
        }

        /// <summary>
        /// Cancel and Handled are read-write flags that handlers set; both start false.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return this.CancelRequested;
            }
            set
            {
                this.CancelRequested = value;
            }
        }

        public byte[] Payload
        {
            get
            {
                return this.PayloadBytes;
            }
        }

        public byte[] Checksum
        {
            get
            {
                return this.ChecksumBytes;
            }
        }

        public bool Handled
        {
            get
            {
                return this.HandledFlag;
            }
            set
            {
                this.HandledFlag = value;
            }
        }

        internal byte[] PayloadBytes;

        internal byte[] ChecksumBytes;

        internal bool CancelRequested = false;

        internal bool HandledFlag = false;
    }

    /// <summary>
    /// Shared MemoryStreams are reused across calls to hold intermediate results, which is why
    /// DecodeLocked serializes access through syncRoot.
    /// </summary>
    internal class StreamDecoder
    {

        /// <summary>
        /// The capacities are initialized to int.MaxValue and int.MinValue, and DecodeStream
        /// compares against exactly these values.
        /// </summary>
        static StreamDecoder()
        {
            decryptBuffer = null;
            inflateBuffer = null;
            decryptCapacity = int.MaxValue;
            inflateCapacity = int.MinValue;
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }

        internal static byte[] DecodeLocked(Stream input)
        {
            byte[] result;
            lock (syncRoot)
            {
                result = StreamDecoder.DecodeStream(97L, input);
            }
            return result;
        }

        /// <summary>
        /// Tries the locked path first. If a HostProtectionException is raised, it decodes again on
        /// the same stream without taking the lock.
        /// </summary>
        internal static byte[] DecodeWithFallback(long seed, Stream input)
        {
            byte[] result;
            try
            {
                result = StreamDecoder.DecodeLocked(input);
            }
            catch (System.Security.HostProtectionException)
            {
                result = StreamDecoder.DecodeStream(97L, input);
            }
            return result;
        }

        /// <summary>
        /// The seed argument is not read; the result depends only on the stream's contents.
        /// </summary>
        internal static byte[] DecodeStream(long seed, Stream input)
        {
            Stream stream = input;
            MemoryStream output = null;
            // Starting at 1 and stopping before 4 discards three leading bytes.
            int index = 0 + 1;
            while (index < 4)
            {
                int skipped = input.ReadByte();
                index++;
            }
            // The flag byte is stored inverted. For example, a stored 0xF5 becomes 0xFF0A after
            // the complement and ushort truncation, so both bit 2 (decrypt) and bit 8 (inflate)
            // are set. At end of stream, ReadByte's -1 becomes 0xFFFF and complements to 0, so no
            // flags are set.
            ushort header = unchecked((ushort)input.ReadByte());
            header = unchecked((ushort)(~(int)header));
            if ((header & 2) != 0)
            {
                DESCryptoServiceProvider decCsp = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                int ivRead = input.Read(iv, 0, 8);
                decCsp.IV = iv;
                byte[] key = new byte[8];
                input.Read(key, 0, 8);
                // Scans the eight key bytes read from the stream. When none is nonzero, the key is
                // taken from the executing assembly's public key token instead.
                bool keyEmpty = true;
                byte[] keyBytes = key;
                int keyIndex = 0;
                while (keyIndex < keyBytes.Length)
                {
                    byte b = keyBytes[keyIndex];
                    if (b != 0)
                    {
                        keyEmpty = false;
                        break;
                    }
                    keyIndex++;
                }
                if (keyEmpty)
                {
                    key = StreamDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                decCsp.Key = key;
                if (StreamDecoder.decryptBuffer == null)
                {
                    if (StreamDecoder.decryptCapacity == 2147483647)
                    {
                        StreamDecoder.decryptBuffer.Capacity = (int)input.Length;
                    }
                    else
                    {
                        StreamDecoder.decryptBuffer.Capacity = StreamDecoder.decryptCapacity;
                    }
                }
                // Writing restarts at position 0 of the shared buffer rather than replacing the
                // stream.
                StreamDecoder.decryptBuffer.Position = 0L;
                ICryptoTransform cryptoTransform = decCsp.CreateDecryptor();
                int inputBlockSize = cryptoTransform.InputBlockSize;
                int outputBlockSize = cryptoTransform.OutputBlockSize;
                byte[] outputBlock = new byte[cryptoTransform.OutputBlockSize];
                byte[] inputBlock = new byte[cryptoTransform.InputBlockSize];
                int offset;
                // Only full blocks strictly before the end are processed here. The last block,
                // whether partial or exactly full, is left for TransformFinalBlock, which removes
                // the padding.
                for (offset = (int)input.Position; offset + inputBlockSize < input.Length; offset += inputBlockSize)
                {
                    input.Read(inputBlock, 0, inputBlockSize);
                    int written = cryptoTransform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                    StreamDecoder.decryptBuffer.Write(outputBlock, 0, written);
                }
                input.Read(inputBlock, 0, (int)(input.Length - (long)offset));
                byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(input.Length - (long)offset));
                StreamDecoder.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                // The decrypted bytes become the source for the optional inflate step and are also
                // the result if no inflate follows.
                stream = StreamDecoder.decryptBuffer;
                stream.Position = 0L;
                output = StreamDecoder.decryptBuffer;
            }
            if ((header & 8) != 0)
            {
                if (StreamDecoder.inflateBuffer == null)
                {
                    if (StreamDecoder.inflateCapacity == -2147483648)
                    {
                        StreamDecoder.inflateBuffer.Capacity = (int)stream.Length * 2;
                    }
                    else
                    {
                        StreamDecoder.inflateBuffer.Capacity = StreamDecoder.inflateCapacity;
                    }
                }
                // stream is either the original input at its current position or the decrypted
                // buffer rewound to 0.
                StreamDecoder.inflateBuffer.Position = 0L;
                DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
                // The loop reads 1000-byte chunks and ends at the first read that returns fewer
                // bytes.
                int chunkSize = 1000;
                byte[] buffer = new byte[chunkSize];
                int read;
                do
                {
                    read = deflateStream.Read(buffer, 0, chunkSize);
                    if (read > 0)
                    {
                        StreamDecoder.inflateBuffer.Write(buffer, 0, read);
                    }
                }
                while (read >= chunkSize);
                output = StreamDecoder.inflateBuffer;
            }
            // When neither flag is set, the method returns everything left in input after the four
            // header bytes.
            if (output != null)
            {
                return output.ToArray();
            }
            byte[] remaining = new byte[(int)(input.Length - input.Position)];
            int remainingRead = input.Read(remaining, 0, remaining.Length);
            return remaining;
        }

        /// <summary>
        /// Returns the eight token bytes in the order they appear in the assembly name, or null
        /// when the name has no token, the token is "null", or parsing fails. For example,
        /// "PublicKeyToken=0011223344556677" yields 00 11 22 33 44 55 66 77 on little-endian
        /// hardware, because GetBytes produces 77 first and Reverse flips it.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                // Skips past the 15 characters of "PublicKeyToken=" to the first hex digit.
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }
                string text = fullName.Substring(index, 16);
                long value = long.Parse(text, NumberStyles.HexNumber);
                byte[] token = BitConverter.GetBytes(value);
                Array.Reverse(token);
                return token;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Guards the two shared buffers below, which are assigned once in the static constructor.
        /// </summary>
        private static readonly object syncRoot;

        private static readonly int decryptCapacity;

        private static readonly int inflateCapacity;

        private static readonly MemoryStream decryptBuffer;

        private static readonly MemoryStream inflateBuffer;

    }

    /// <summary>
    /// ErrorCode and Details are public fields, so handlers can read them and code can change them
    /// after construction.
    /// </summary>
    public class ArchiveException : Exception
    {

        /// <summary>
        /// Uses a default error code from Constants and an empty detail text.
        /// </summary>
        public ArchiveException()
        {
            this.ErrorCode = Constants.GetInt(17943);
            this.Details = "";
        }

        public ArchiveException(string details, int errorCode)
        {
            this.Details = details;
            this.ErrorCode = errorCode;
        }

        public int ErrorCode;

        public string Details;

    }

    internal class Sentinel
    {
    }
}

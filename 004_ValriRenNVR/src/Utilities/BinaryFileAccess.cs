/*
 * Wraps one file opened for chunked binary reading and one for binary writing; each is opened by
 * its start method, used through Read or Write, and closed by the matching stop method. Failures
 * come back as false with the exception text in ErrorMessage instead of as exceptions.
 */
using System;
using System.IO;

namespace ValriRen.NVR.Utilities
{
    public class BinaryFileAccess
    {        
        private FileStream _filereader_stream;
        private FileStream _filewriter_stream;
        private BinaryReader _binary_reader;
        private BinaryWriter _binary_writer;

        /// <summary>
        /// Chunk length in bytes for both Read overloads, read again on every call; defaults to
        /// 2000.
        /// </summary>
        public int BufferSize { get; set; }
        public long FileSize { get; set; }
        public string ErrorMessage { get; set; }

        public BinaryFileAccess()
        {
            BufferSize = 2000;
        }

        public bool StartRead(string filename)
        {
            bool success = false;
            if (File.Exists(filename))
            {
                try
                {
                    _filereader_stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    _binary_reader = new BinaryReader(_filereader_stream);

                    FileSize = _filereader_stream.Length;
                    success = true;
                }
                catch (Exception e)
                {
                    FileSize = 0;
                    success = false;
                    ErrorMessage = e.Message;
                }
            }
            else
                ErrorMessage = "File Not Found";

            return success;
        }

        public bool StartWrite(string filename)
        {
            return StartWrite(filename, false);
        }

        public bool StartWrite(string filename, bool overwrite)
        {
            bool success = false;

            // CreateNew makes opening fail when the file already exists; Create truncates the
            // existing file instead.
            FileMode mode = FileMode.CreateNew;
            if (overwrite)
                mode = FileMode.Create;

            try
            {
                _filewriter_stream = new FileStream(filename, mode, FileAccess.Write);
                _binary_writer = new BinaryWriter(_filewriter_stream);

                success = true;
            }
            catch (UnauthorizedAccessException ue)
            {
                success = false;
                ErrorMessage = ue.Message;
            }
            catch (Exception e)
            {
                success = false;
                ErrorMessage = e.Message;
            }

            return success;
        }

        public bool Read(out byte[] data)
        {
            bool success = false;
            // data is never null on return; it stays empty if the read throws, for example when
            // StartRead was never called.
            data = new byte[0];

            try
            {
                // Near the end of the file this returns fewer than BufferSize bytes, and at the
                // end an empty array, both counted as success.
                data = _binary_reader.ReadBytes(BufferSize);
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                ErrorMessage = e.Message;
            }

            return success;
        }

        public bool Read(int chunk_position, out byte[] data)
        {
            bool success = false;
            data = new byte[0];

            try
            {
                // Computed in long so large files don't overflow int: chunk 3 with BufferSize 2000
                // seeks to byte 6000. A negative index throws and returns false; an index beyond
                // the last chunk reads an empty array.
                _binary_reader.BaseStream.Position = (long)chunk_position * (long)BufferSize;
                data = _binary_reader.ReadBytes(BufferSize);
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                ErrorMessage = e.Message;
            }

            return success;
        }
        public bool Write(byte[] data)
        {
            bool success = false;

            try
            {
                // Writes the bytes with no length prefix, directly after whatever was written
                // before.
                _binary_writer.Write(data);
                success = true;
            }
            catch (UnauthorizedAccessException ue)
            {
                success = false;
                ErrorMessage = ue.Message;
            }
            catch (Exception e)
            {
                success = false;
                ErrorMessage = e.Message;
            }

            return success;
        }

        public void StopRead()
        {
            try
            {
                // The reader is closed before its stream; any error, including a call before
                // StartRead, is ignored.
                _binary_reader.Close();
                _filereader_stream.Close();
            }
            catch (Exception) { }
        }

        public void StopWrite()
        {
            try
            {
                _binary_writer.Close();
                _filewriter_stream.Close();
            }
            catch (Exception) { }
        }
    }
}

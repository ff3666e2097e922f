using System;
using System.Text;
using System.IO;

namespace ValriRen.Utilities.File
{
    /// <summary>
    /// event args converted to a class so can use EventHandler generic type
    /// </summary>
    public class CopyProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Cancel starts false, so a handler that ignores it lets the copy go on.
        /// </summary>
        public CopyProgressEventArgs()
        {
            Cancel = false;
        }
        public int Percentage { get; set; }
        public long FileSize { get; set; }
        public long BytesCopied { get; set; }
        /// <summary>
        /// The chunk just written; on the last chunk its length can be below BufferSize.
        /// </summary>
        public byte[] Buffer { get; set; }
        public bool Cancel { get; set; }
    }


    /// <summary>
    /// Reports the progress of a copy; setting cancel stops it.
    /// </summary>
    public delegate void CopyProgressDelegate(int percentage, long size, long bytes_copied, byte[] buffer, ref bool cancel);

    /// <summary>
    /// Provides binary file reading facilities
    /// </summary>
    public class BinaryFile
    {
        /// <summary>
        /// Bytes per chunk; a 20000 byte file is read as 8000, 8000 and 4000.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 8000; // default buffer size
        // Error constant
        private const string ERROR_TEXT_1000 = "1000:User Cancelled";

        /// <summary>
        /// Occurs during file copy. Percentage copied as well as buffer and source file name
        /// </summary>
        public event CopyProgressDelegate CopyProgress;
        /// <summary>
        /// Occurs during file copy. Percentage copied as well as buffer and source file name
        /// </summary>
        public event EventHandler<CopyProgressEventArgs> CopyProgressEx;


        /// <summary>
        /// These streams stay open from StartRead/StartWrite until StopRead/StopWrite.
        /// </summary>
        private FileStream _filestream_read; // file stream object
        private FileStream _filestream_write; // file steam object
        private BinaryReader _binary_reader; // Binary Reader object
        private BinaryWriter _binary_writer; // Binary Writer object
        private int _BufferSize; // buffer size
        private int _BufferTotal; // buffer total
        private long _Size; // File size variable for class property
        private string _Name; // File name
        private string _ErrorMessage = string.Empty; // error message

        /// <summary>
        /// Contains any reported error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
        }

        /// <summary>
        /// Gets and sets the name of the file e.g. D:\\Temp\\TestFile.tst
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// The file size (read only)
        /// </summary>
        public long Size
        {
            get
            {
                return _Size;
            }
        }

        /// <summary>
        // Buffer size in bytes to read/write from the file
        /// </summary>
        public int BufferSize
        {
            get
            {
                return _BufferSize;
            }
            set
            {
                _BufferSize = value;
            }
        }

        /// <summary>
        /// Calculated value based on the "BufferSize" property and the file length
        /// </summary>
        public int BufferTotal
        {
            get
            {
                return _BufferTotal;
            }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public BinaryFile()
        {
            _Name = string.Empty;
            _Size = 0;
            _BufferSize = DEFAULT_BUFFER_SIZE;
            _ErrorMessage = string.Empty;
           
        }

        #region Reading member functions

        /// <summary>
        /// Start reading opration. Exception if file not found
        /// </summary>
        /// <returns>True if successful otherwise false</returns>
        public bool StartRead()
        {
            bool result = false;
            try
            {
                // A missing file returns false with no message; CopyFile supplies one in that
                // case.
                if (System.IO.File.Exists(_Name))
                {
                    _filestream_read = new FileStream(_Name, FileMode.Open, FileAccess.Read);
                    _binary_reader = new BinaryReader(_filestream_read);
                    _Size = _filestream_read.Length;
                    // Rounds up so a short last chunk counts: 20000 / 8000 = 2.5 gives 3, and an
                    // empty file gives 0. A later change to BufferSize does not update it.
                    _BufferTotal = (int)System.Math.Ceiling(((double)_Size / (double)_BufferSize));
                    result = true;
                }
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }

            // if error then set _Size to zero
            if (!result)
                _Size = 0;

            return result;
        }
        /// <summary>
        /// Start write operation
        /// </summary>
        /// <param name="file_name">Name of the file to write to</param>
        /// <param name="overwite">True over write existing file otherwise false</param>
        /// <returns>True if successful otherwise false</returns>
        public bool StartWrite(string file_name, bool overwite)
        {
            bool result = false; // function return flag
            FileMode mode = FileMode.Create; // create mode

            // if not to overwrite an existing file
            if (!overwite)
                mode = FileMode.CreateNew;

            // With overwite false, CreateNew throws if the target exists, and that message ends up
            // in ErrorMessage.
            try
            {
                _filestream_write = new FileStream(file_name, mode, FileAccess.Write);
                _binary_writer = new BinaryWriter(_filestream_write);

                result = true;
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns the next buffer from the the file
        /// </summary>
        /// <param name="buffer">A byte array reference to the buffer</param>
        /// <returns>True if there is more data to read otherwise false</returns>
        public bool ReadNext(out byte[] buffer)
        {
            byte[] temp_buffer = new byte[_BufferSize]; // temporary buffer
            bool result = true; // function return flag

            // Needs a successful StartRead; otherwise the null reader throws a
            // NullReferenceException, which is a SystemException, so it is caught here and false
            // is returned.
            try
            {
                // read the next chunk of data from the file
                temp_buffer = _binary_reader.ReadBytes(temp_buffer.Length);

                // if buffer is empty then indicate eof
                if (temp_buffer.Length < 1)
                    result = false;
            }
            catch (SystemException e)
            {
                result = false;
                _ErrorMessage = e.Message;
            }
            // ReadBytes returns fewer bytes near the end and none at the end, so callers must use
            // buffer.Length, not BufferSize. A short final chunk still returns true.
            buffer = temp_buffer;
            return result;
        }

        /// <summary>
        /// Write the "buffer" to file
        /// </summary>
        /// <param name="buffer">A byte array buffer to write to file</param>
        /// <returns>True if successful otherwise false</returns>
        public bool WriteNext(byte[] buffer)
        {
            bool result = false; // function return value

            // Writes the raw bytes with no length prefix, so the output matches the input byte for
            // byte.
            try
            {
                // write buffer to file
                _binary_writer.Write(buffer);
                result = true;
            }
            catch (SystemException e)
            {
                 _ErrorMessage = e.Message;
            }
            return result;
        }
        #endregion

        #region Reading member functions

        /// <summary>
        /// Read from a source file and return the buffer read to the caller
        /// </summary>
        /// <param name="file_name">Source file to read from</param>
        /// <param name="startposition">Position within the file to start reading</param>
        /// <param name="buffer">Returns the file buffer contents</param>
        /// <returns>The end position within the file that was read</returns>
        public long ReadNext(string file_name, long startposition, out byte[] buffer)
        {
            byte[] temp_buffer = new byte[_BufferSize]; // temporary buffer
            bool result = true; // function return flag
            FileMode mode = FileMode.Open;

            // Opens and closes the file on each call, so no StartRead is needed and nothing is
            // held open between calls.
            try
            {
                using (FileStream fs = new FileStream(file_name, mode, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // set when past end of file error
                        if (startposition > br.BaseStream.Length)
                        {
                            result = false;
                            _ErrorMessage = "Attempt to read past end of file";
                        }
                        else
                        {

                            // set position in file to read from
                            br.BaseStream.Position = startposition;

                            // read from source file
                            temp_buffer = br.ReadBytes(temp_buffer.Length);

                            // update start pos 
                            if (temp_buffer.Length < 1)
                                result = false;
                            else
                                startposition = br.BaseStream.Position;
                        }
                        br.Close();
                        fs.Close();

                    }
                }
            }
            catch (SystemException e)
            {
                result = false;
                _ErrorMessage = e.Message;
            }

            // set return values
            buffer = temp_buffer;

            // if error
            if (!result)
                startposition = 0;

            // The returned position is where the next call should start, and 0 means nothing was
            // read or an error occurred. For a 20000 byte file with 8000 per chunk the calls
            // return 8000, 16000, 20000 (a 4000 byte chunk), then 0.
            return startposition;
        }

        /// <summary>
        /// Write a "buffer" to a target file
        /// </summary>
        /// <param name="file_name">Target file</param>
        /// <param name="buffer">A reference to a byte array buffer</param>
        /// <returns>True if successful otherwise false</returns>
        public bool WriteNext(string file_name, byte[] buffer)
        {
            bool result = false; // function return value
            FileMode mode = FileMode.Append;

            try
            {
                // Append creates a missing file and adds to the end of an existing one, so
                // repeated calls build the file chunk by chunk without replacing old content.
                using (FileStream fs = new FileStream(file_name, mode, FileAccess.Write))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        result = true;
                        if (result)
                        {
                            result = false;
                            // write buffer to file
                            bw.Write(buffer);
                            bw.Close();
                            fs.Close();
                            result = true;
                        }
                    }
                }
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }
            return result;
        }

        #endregion

        #region Closing member functions

        /// <summary>
        /// Close all read operation and file handles
        /// </summary>
        public void StopRead()
        {
            // Only valid after a successful StartRead.
            _binary_reader.Close();
            _filestream_read.Close();
        }

        /// <summary>
        /// Close all write operations and file handles
        /// </summary>
        public void StopWrite()
        {
            // Only valid after a successful StartWrite.
            _binary_writer.Close();
            _filestream_write.Close();
        }
        #endregion 


        /// <summary>
        /// Gets the current read position 
        /// </summary>
        /// <returns>The current read position -1 on error</returns>
        public long GetReadPosition()
        {
            long result = -1;
            try
            {
                // Returns -1 before StartRead and after StopRead, when the reader is null or
                // closed.
                result = _binary_reader.BaseStream.Position;
            }
            catch (System.Exception)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Set the current readposition
        /// </summary>
        /// <param name="position">The new position to set the read position at</param>
        /// <returns>True if successful otherwise false</returns>
        public bool SetReadPosition(long position)
        {
            bool result = false;
            try
            {
                // A negative position throws, giving false; a position past the end is accepted,
                // and the next read is then empty.
                _binary_reader.BaseStream.Position = position;
                result = true;
            }
            catch (System.Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Converts a byte array to a string
        /// </summary>
        /// <param name="buffer">The byte array to convert</param>
        /// <returns>The result if successful otherwise an empty string</returns>
        public string ByteArrayToString(byte[] buffer)
        {
            string result = string.Empty;
            try
            {
                // ASCII turns every byte above 0x7F into '?'; a null buffer gives an empty string
                // and a message.
                result = System.Text.Encoding.ASCII.GetString(buffer);
            }
            catch (System.SystemException e)
            {
                _ErrorMessage = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Copy a file from a source to a target location
        /// </summary>
        /// <param name="source_file">Full name and path to the source file</param>
        /// <param name="target_file">File name and path to the destination file</param>
        /// <returns>True if successful otherwise false</returns>
        public bool CopyFile(string source_file, string target_file, bool overwrite)
        {
            // set source file name
            _Name = source_file;
            // Cleared first because the final result depends only on whether a message was set
            // during this copy.
            _ErrorMessage = string.Empty;

            // start copy process
            bool result = StartRead();
            if (!result && string.IsNullOrEmpty(_ErrorMessage))
                _ErrorMessage = "Unable to open source file";
            long position = 0;
            bool cancel_flag = false;
            int percentage = 0;

            // typical COPY loop
            if (result)
            {
                byte[] buffer;
                // The first chunk is read before the target is opened, so an empty source creates
                // no target file and still returns true.
                result = ReadNext(out buffer);
                // if there's data to process
                if (result)
                    result = StartWrite(target_file, overwrite);

                // Each pass writes a chunk, reports progress, checks for a cancel and then reads
                // the next chunk. When ReadNext returns false at end of file the loop ends without
                // setting a message.
                while (result)
                {

                    // copy buffer to destination file
                    result = WriteNext(buffer);

                    if (result)
                    {
                        position += buffer.Length;
                        // Float division, e.g. 8000 of 20000 bytes gives 40. Size is never 0 here
                        // because an empty file never enters the loop.
                        percentage = (int)(((float)position / (float)_Size) * 100);

                        // event handler Delegate
                        if (this.CopyProgress != null)
                            this.CopyProgress(percentage, _Size, position, buffer, ref cancel_flag);


                        if (this.CopyProgressEx != null)
                        {
                            CopyProgressEventArgs args = new CopyProgressEventArgs();
                            args.Percentage = percentage;
                            args.FileSize = _Size;
                            args.BytesCopied = position;
                            args.Buffer = buffer;


                            this.CopyProgressEx(this, args);

                            cancel_flag = args.Cancel;
                            System.Diagnostics.Debug.WriteLine("cancel : " + args.Cancel);
                        }



                        // A cancelled copy leaves the chunks already written in the target file.
                        if (cancel_flag || GetCancel())
                        {
                            lock (this) { _cancel = false; }
                            _ErrorMessage = ERROR_TEXT_1000;
                            break;
                        }
                        result = ReadNext(out buffer);
                    }
                }
            }

            // close impicitly
            if (_binary_writer != null)
                StopWrite();
            // The writer is closed before the reader, and each is checked because either may never
            // have been opened.
            if (_binary_reader != null)
                StopRead();
            // Success means no message, so a read error inside the loop, which sets one, makes the
            // whole copy fail.
            if (string.IsNullOrEmpty(_ErrorMessage))
                result = true;
            else
                result = false;
            return result;
        }

        private bool _cancel = false;
        public void Cancel()
        {
            // The lock lets another thread, such as the UI, call Cancel while CopyFile runs.
            lock (this)
            {
                _cancel = true;
            }
        }
        public bool GetCancel()
        {
            bool result = false;
            lock (this)
            {
                result = _cancel;
            }
            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System.IO;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Class which reads from and writes to a flat file containing video data buffered 
    /// frame by frame.
    /// </summary>
    public class FileNameIndexedVideoBuffering : IVideoBufferTable
    {
        #region API Methods

        /// <summary>
        /// Saves the record into the database file.
        /// </summary>
        /// <param name="image_properties"></param>
        /// <returns>Auto-Incremented Record ID</returns>
        public long Add(BasicPropertyBag image_properties)
        {
            long result_id = 0;

            //============================
            // Convert image_properties
            //============================
            DatafileInfo dfi;
            bool ok = VideoDatabaseHandler.ConvertToDataFileInfo(image_properties, out dfi);
            if (ok)
            {
                string from_datapath = Path.GetDirectoryName(dfi.Datafilename);
                string from_datafile = Path.GetFileName(dfi.Datafilename);

                FileSystemIO fsio = new FileSystemIO();
                dfi.Datafilename = Path.Combine(from_datapath, fsio.GetNextDataFileName(from_datapath, dfi));

                //now dfi.Datafilename is set to the filename we've freshly computed (to mark as existing),
                //however the data file exists under a temporary original filename so we need to rename it
                //before just updating the source buffer databse with the newly recalculated filename for it (for playback purposes)...
                result_id = dfi.DBRecordID;
                // The new name is recorded before the move is tried. A failed move puts the
                // original name back and gives -1, so this entry names the file that exists.
                image_properties.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, dfi.Datafilename);

                //move the from file to the target file (rename it because it was precalculated to be unique...)
                try
                {
                    System.IO.File.Move(Path.Combine(from_datapath, from_datafile), dfi.Datafilename);
                }
                catch (Exception ex) { image_properties.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, Path.Combine(from_datapath, from_datafile)); result_id = -1; }

                // Registers the folder so that FindNext, Delete, GetRecordCount and Purge will
                // search it.
                VideoBufferPathsCache.AddPath(from_datapath);
            }

            return result_id;
        }

        /// <summary>
        /// Deletes the datafile of the record with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public void Delete(long key)
        {
            List<string> paths = VideoBufferPathsCache.GetPaths();

            V2DataFileFormat nformat = new V2DataFileFormat();
            foreach (string path in paths)
            {
                string file = string.Empty;
                try
                {
                    file = nformat.FindDataFile(path, Convert.ToInt32(key));
                    if (!string.IsNullOrEmpty(file))
                    {
                        string from_datafile = Path.Combine(path, file);
                        System.IO.File.Delete(from_datafile);
                    }
                }
                catch (Exception ex) { }

                if (!string.IsNullOrEmpty(file))
                {
                    break;
                }
            }
        }

        private Constants _constants = new Constants();

        /// <summary>
        /// Returns a key/value array with the contents of the next record
        /// in the table.
        /// </summary>
        /// <returns></returns>
        public BasicPropertyBag FindNext()
        {
            BasicPropertyBag bpb = new BasicPropertyBag();
            List<string> paths = VideoBufferPathsCache.GetPaths();

            V2DataFileFormat nformat = new V2DataFileFormat();
            DatafileInfo dfi_ = null;
            foreach (string path in paths)
            {
                if (nformat.GetFirstDataFile(path, DatafileTypes.Video, out dfi_, VideoBufferPathsCache.GetLastFind()))
                {
                    VideoBufferPathsCache.SetLastFind(dfi_.Datafilename);

                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, (long)dfi_.DBRecordID);
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, Path.Combine(path, dfi_.Datafilename));
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.STARTTIME, dfi_.StartTime);
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.ENDTIME, dfi_.EndTime);
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, dfi_.TotalFrames);
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.RESOLUTION, dfi_.FrameSize);
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.CAMERAID, dfi_.CameraNumber);
                    // Codec 0 is reported as MPEG4 and every other value as H264.
                    bpb.Set(_constants.DATABASE.VIDEO_BUFFERING.CODEC, (dfi_.Codec == 0) ? "MPEG4" : "H264");

                    break;
                }
            }

            return bpb;
        }

        public long GetRecordCount()
        {
            long result = 0;
            List<string> paths = VideoBufferPathsCache.GetPaths();

            V2DataFileFormat nformat = new V2DataFileFormat();
            foreach (string path in paths)
            {
                result += nformat.FindDataFileBFI(path).Count;
            }

            return result;
        }

        #endregion
    }
}

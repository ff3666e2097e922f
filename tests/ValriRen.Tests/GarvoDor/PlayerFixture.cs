using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities.XML.Binary;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.Tests.GarvoDor
{
    /// <summary>
    /// One short clip recorded with VideoBuilderAndIndexer (ffmpeg), kept as a plain clip for the file player and
    /// as the first data file of a database backup folder, with a second, later one: their day table and folder
    /// index laid out as VideoDatabaseBackup writes them.
    /// </summary>
    public class PlayerFixture
    {
        public const int CAMERA = 3;
        public const int FRAMES = 20;
        public const int RECORD_ID = 7;
        public readonly DateTime Start = new DateTime(2021, 3, 5, 10, 0, 0);
        public readonly long DataID = General.ConvertToDataID(1, RECORD_ID);
        public string Folder { get; private set; }
        public string DataFile { get; private set; }
        public string Clip { get; private set; }
        /// <summary>
        /// The backup folder's second data file of the camera: three frames, a second after the first file ends.
        /// </summary>
        public string NextDataFile { get; private set; }

        public DateTime NextStart
        {
            get { return FrameTime(FRAMES + 10); }
        }

        public DateTime End
        {
            get { return FrameTime(FRAMES - 1); }
        }

        public PlayerFixture()
        {
            TestStorage.Init();
            string root = Path.Combine(TestStorage.Root, "player." + Path.GetRandomFileName());
            Folder = Path.Combine(root, "backup");
            Directory.CreateDirectory(Folder);

            string recorded = _Record(root, "recorded", 0, FRAMES);

            Clip = Path.Combine(root, "clip.mp4");
            File.Copy(recorded, Clip);

            DatafileInfo dfi = new DatafileInfo { DBRecordID = RECORD_ID, StartTime = Start, EndTime = End, CameraNumber = CAMERA, FileType = DatafileTypes.Video, FrameSize = "160x120", TotalFrames = FRAMES };
            DataFile = Path.Combine(Folder, new V2DataFileFormat().CreateDatafilename(dfi));
            File.Copy(recorded, DataFile);

            DatafileInfo next = new DatafileInfo { DBRecordID = RECORD_ID + 1, StartTime = NextStart, EndTime = FrameTime(FRAMES + 12), CameraNumber = CAMERA, FileType = DatafileTypes.Video, FrameSize = "160x120", TotalFrames = 3 };
            NextDataFile = Path.Combine(Folder, new V2DataFileFormat().CreateDatafilename(next));
            File.Copy(_Record(root, "next", FRAMES + 10, 3), NextDataFile);

            DayTable day = new DayTable();
            List<DayTable> other_days;
            day.Add(CAMERA, Start, End, DataID, out other_days);
            day.Add(CAMERA, NextStart, next.EndTime, General.ConvertToDataID(1, RECORD_ID + 1), out other_days);
            day.DataID = 1;
            new DayTableFileManager(Folder).SaveDayTable(new List<DayTable> { day });

            Constants constants = new Constants();
            BasicPropertyBag index = new BasicPropertyBag();
            index.Set(constants.PLAYER.FOLDERPLAYER.START_DATE, Start);
            index.Set(constants.PLAYER.FOLDERPLAYER.END_DATE, FrameTime(FRAMES + 12));
            index.Set(constants.PLAYER.FOLDERPLAYER.FILE_COUNT, 2);
            index.Set(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string> { { CAMERA, "Gate" } });
            new Serialize().ToDisk(Path.Combine(Folder, constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX), index, true);
        }

        /// <summary>
        /// Records frames first to first + count - 1 of the camera's timeline into a clip of its own.
        /// </summary>
        private string _Record(string root, string name, int first, int count)
        {
            VideoBuilderAndIndexer builder = new VideoBuilderAndIndexer();
            if (!builder.Start(CAMERA, new System.Windows.Size(160, 120), false, root, name))
                throw new InvalidOperationException("ffmpeg did not start: " + builder.VideoFileCreatorWorkingSet.VideoFileBuilder.ErrorMessage);
            for (int i = first; i < first + count; i++)
            {
                int frame_count;
                builder.AddFrameToVideoBuild(_Jpeg(i % FRAMES), FrameTime(i), out frame_count);
            }
            if (!builder.EndVideoBuild())
                throw new InvalidOperationException("clip not built: " + builder.VideoFileCreatorWorkingSet.VideoFileBuilder.ErrorMessage);
            return builder.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile;
        }

        public DateTime FrameTime(int frame)
        {
            return Start.AddMilliseconds(100 * frame);
        }

        private static byte[] _Jpeg(int frame)
        {
            using (Bitmap bitmap = new Bitmap(160, 120))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(frame * 12, 40, 255 - frame * 12));
                graphics.DrawString(frame.ToString(), SystemFonts.DefaultFont, Brushes.White, 10, 10);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}

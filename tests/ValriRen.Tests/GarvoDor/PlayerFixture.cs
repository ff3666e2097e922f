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
    /// as the data file of a database backup folder: its day table and folder index laid out as VideoDatabaseBackup
    /// writes them.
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

            VideoBuilderAndIndexer builder = new VideoBuilderAndIndexer();
            if (!builder.Start(CAMERA, new System.Windows.Size(160, 120), false, root, "recorded"))
                throw new InvalidOperationException("ffmpeg did not start: " + builder.VideoFileCreatorWorkingSet.VideoFileBuilder.ErrorMessage);
            for (int i = 0; i < FRAMES; i++)
            {
                int frame_count;
                builder.AddFrameToVideoBuild(_Jpeg(i), FrameTime(i), out frame_count);
            }
            if (!builder.EndVideoBuild())
                throw new InvalidOperationException("clip not built: " + builder.VideoFileCreatorWorkingSet.VideoFileBuilder.ErrorMessage);
            string recorded = builder.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile;

            Clip = Path.Combine(root, "clip.mp4");
            File.Copy(recorded, Clip);

            DatafileInfo dfi = new DatafileInfo { DBRecordID = RECORD_ID, StartTime = Start, EndTime = End, CameraNumber = CAMERA, FileType = DatafileTypes.Video, FrameSize = "160x120", TotalFrames = FRAMES };
            DataFile = Path.Combine(Folder, new V2DataFileFormat().CreateDatafilename(dfi));
            File.Copy(recorded, DataFile);

            DayTable day = new DayTable();
            List<DayTable> other_days;
            day.Add(CAMERA, Start, End, DataID, out other_days);
            day.DataID = 1;
            new DayTableFileManager(Folder).SaveDayTable(new List<DayTable> { day });

            Constants constants = new Constants();
            BasicPropertyBag index = new BasicPropertyBag();
            index.Set(constants.PLAYER.FOLDERPLAYER.START_DATE, Start);
            index.Set(constants.PLAYER.FOLDERPLAYER.END_DATE, End);
            index.Set(constants.PLAYER.FOLDERPLAYER.FILE_COUNT, 1);
            index.Set(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string> { { CAMERA, "Gate" } });
            new Serialize().ToDisk(Path.Combine(Folder, constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX), index, true);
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

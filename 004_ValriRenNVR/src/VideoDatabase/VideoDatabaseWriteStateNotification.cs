/*
 * Keeps small state files through ConfigurationStorage so that a later run can find video database
 * writes that did not finish and can tell whether the application last stopped normally.
 * NotifyAddState records the progress of one write per id, IsAnyAddStateIncomlete lists state
 * files whose state is not WrittenToDaytable, and ClearAllStates deletes the state files it finds.
 * NotifyApplicationStartStop and DidApplicationExitCleanly share a single "AppStartStop" file.
 * DidApplicationExitCleanly has to be called before NotifyApplicationStartStop(true), because a
 * start removes the Stop entry it checks.
 */
namespace ValriRen.NVR.VideoDatabase
{
    using ValriRen.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class VideoDatabaseWriteStateNotification : LoggingBase
    {
        private Constants _constants = new Constants();

        /// <summary>
        /// These keys are shared between the writer and the readers below; renaming them stops
        /// existing state files from being read.
        /// </summary>
        private string ADDSTATE_STATE = "state";
        private string ADDSTATE_DATA = "data";
        private string APPLICATION_NAME = "DATA_WRITE_STATE";
        private string CONFIG_EXTENSION = ".state";

        /// <summary>
        /// States are stored by name, not number; only WrittenToDaytable counts as finished, and
        /// Starting and WrittenToDB are both reported as incomplete.
        /// </summary>
        public enum DatabaseWriteDataState : int
        {
            Starting = 0,
            WrittenToDB = 1,
            WrittenToDaytable = 2
        }

        /// <summary>
        /// Each id gets its own file, e.g. id 42 writes "42.state". A failure in either Set call is
        /// logged and not rethrown, so the caller cannot tell it happened.
        /// </summary>
        public void NotifyAddState(int id, VideoDatabaseWriteStateNotification.DatabaseWriteDataState add_state, object data)
        {
            ConfigurationStorage add_stater = new ConfigurationStorage();
            add_stater.AllUsers = true;
            add_stater.ApplicationName = this.APPLICATION_NAME;
            add_stater.Filename = id.ToString() + this.CONFIG_EXTENSION;
            add_stater.AutoSave = true;
            add_stater.BackupOnSave = false;
            add_stater.SetFolderName(this._constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);

            try
            {
                add_stater.Set(ADDSTATE_STATE, add_state.ToString());
                add_stater.SetPrivate(ADDSTATE_DATA, data);
            }
            catch (Exception ex)
            {
                this._WriteToLog(LogActivityType.Error, "NotifyAddState", "Set ADDSTATE_STATE or ADDSTATE_DATA failed");
                this._WriteToLog(LogActivityType.Error, "NotifyAddState", ex.Message);
            }
        }

        /// <summary>
        /// Returns file names with their extension, e.g. "42.state", not bare ids. A file without a
        /// state entry is skipped, and any exception, such as a missing folder, ends the scan and
        /// returns what was collected so far.
        /// </summary>
        public List<string> IsAnyAddStateIncomlete()
        {
            List<string> incomplete_writes = new List<string>();

            try
            {
                string[] files = Directory.GetFiles(Path.Combine(this._constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, APPLICATION_NAME), "*" + this.CONFIG_EXTENSION);

                for (int i = 0; i < files.Length; i++)
                {
                    ConfigurationStorage add_stater = new ConfigurationStorage();
                    add_stater.AllUsers = true;
                    add_stater.ApplicationName = this.APPLICATION_NAME;
                    add_stater.Filename = Path.GetFileName(files[i]);
                    add_stater.AutoSave = true;
                    add_stater.BackupOnSave = false;
                    add_stater.SetFolderName(this._constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);

                    if (add_stater.Exists(ADDSTATE_STATE))
                    {
                        if (add_stater.Get(ADDSTATE_STATE, string.Empty) != DatabaseWriteDataState.WrittenToDaytable.ToString())
                            incomplete_writes.Add(Path.GetFileName(files[i]));
                    }
                }
            }
            catch (Exception)
            {
            }

            return incomplete_writes;
        }

        /// <summary>
        /// Errors are caught for each file separately, so a file that cannot be deleted does not
        /// stop the rest from being removed.
        /// </summary>
        public void ClearAllStates()
        {
            string[] files = new string[0];
            try
            {
                files = Directory.GetFiles(Path.Combine(this._constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, APPLICATION_NAME), "*" + this.CONFIG_EXTENSION);
            }
            catch (Exception)
            {
                files = new string[0];
            }

            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    File.Delete(files[i]);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A start stores the Start time and deletes Stop; a stop stores the Stop time and leaves
        /// Start in place.
        /// </summary>
        public void NotifyApplicationStartStop(bool start)
        {
            ConfigurationStorage ss_stater = new ConfigurationStorage();
            ss_stater.AllUsers = true;
            ss_stater.ApplicationName = this.APPLICATION_NAME;
            ss_stater.Filename = "AppStartStop" + this.CONFIG_EXTENSION;
            ss_stater.AutoSave = true;
            ss_stater.BackupOnSave = false;
            ss_stater.SetFolderName(this._constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);

            try
            {
                ss_stater.Set(start ? "Start" : "Stop", DateTime.Now);
                if (start)
                    ss_stater.Delete("Stop");

                Logging.Log.WriteToAppCrashLog("NotifyApplicationStartStop", "Application " + (start ? "Start" : "Stop"));
                _WriteToLog(LogActivityType.Information, "NotifyApplicationStartStop", "Application " + (start ? "Start" : "Stop"));
            }
            catch (Exception ex)
            {
                Logging.Log.WriteToAppCrashLog("NotifyApplicationStartUp", "Set " + (start ? "Start" : "Stop") + " Failed");
                this._WriteToLog(LogActivityType.Error, "NotifyApplicationStartUp", "Set " + (start ? "Start" : "Stop") + " Failed");
                this._WriteToLog(LogActivityType.Error, "NotifyApplicationStartUp", ex.Message);
            }
        }

        /// <summary>
        /// True only when a Stop entry exists, that is, when a stop was recorded after the most
        /// recent start.
        /// </summary>
        public bool DidApplicationExitCleanly()
        {
            ConfigurationStorage ss_stater = new ConfigurationStorage();
            ss_stater.AllUsers = true;
            ss_stater.ApplicationName = this.APPLICATION_NAME;
            ss_stater.Filename = "AppStartStop" + this.CONFIG_EXTENSION;
            ss_stater.AutoSave = true;
            ss_stater.BackupOnSave = false;
            ss_stater.SetFolderName(this._constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);

            return ss_stater.Exists("Stop");
        }
    }
}

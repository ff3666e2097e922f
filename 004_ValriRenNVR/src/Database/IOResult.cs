/*
 * Carries the outcome of a database operation: a result code, a message, and a property bag whose
 * "data" key holds an optional payload such as a newly assigned ID. A fresh result is NotSet, and
 * IsSuccessOrNotSet lets callers treat an untouched result as not failed.
 */
namespace ValriRen.NVR.Database {
    using System;

    using ValriRen.NVR.Utilities;
    using ValriRen.NVR.Database.LowLevel;

    [Serializable]
    public class IOResult
    {
        public enum DatabaseResult
        {
            Success = 0,
            Error = 1,
            InsufficientSpace = 2,
            NotSet = 3
        }

        public DatabaseResult Result { get; set; }
        public string Message { set; get; }
        public BasicPropertyBag Properties { get; set; }

        public bool IsSuccess { get { return Result == DatabaseResult.Success; } }
        public bool IsSuccessOrNotSet { get { return Result == DatabaseResult.Success || Result == DatabaseResult.NotSet; } }

        public IOResult()
        {
            Result = DatabaseResult.NotSet;
            Message = string.Empty;
            Properties = new BasicPropertyBag();
        }
        /// <summary>
        /// A null message is stored as empty, so this constructor never leaves Message null.
        /// </summary>
        public IOResult(DatabaseResult result, string message)
        {
            if (string.IsNullOrEmpty(message)) message = string.Empty;
            this.Message = message;
            Result = result;
            Properties = new BasicPropertyBag();
        }

        public override string ToString()
        {
            return Result.ToString();
        }
        /// <summary>
        /// Maps a bool onto Success or Error only, so this call never produces NotSet or
        /// InsufficientSpace.
        /// </summary>
        public void Set(bool success)
        {
            Result = success ? DatabaseResult.Success : DatabaseResult.Error;
        }

        /// <summary>
        /// Reads and writes the payload under the single "data" key, so each result holds at most
        /// one payload.
        /// </summary>
        public T GetDataProperty<T>(T default_value)
        {
            return Properties.Get<T>("data", default_value);
        }
        public void SetDataProperty(object value)
        {
            Properties.Set("data", value);
        }
    }
}

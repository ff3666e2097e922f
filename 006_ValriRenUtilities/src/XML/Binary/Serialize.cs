using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ValriRen.Utilities.XML.Binary
{
    /// <summary>
    /// Binary serialization of [Serializable] objects to byte arrays and files. A failure does not throw:
    /// the method returns null, false or an empty array and ErrorMessage says why.
    /// </summary>
    public class Serialize
    {
        #region Fields

        private string _error_message = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Why the last call failed; empty after a call that succeeded.
        /// </summary>
        public string ErrorMessage
        {
            get { return _error_message; }
        }

        /// <summary>
        /// When true, FromArray reads only this library's types and the plain framework types that they
        /// hold, so bytes from an unknown sender cannot make it build any other type.
        /// </summary>
        public bool LibraryTypesOnly { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The object as bytes; an empty array when it cannot be serialized.
        /// </summary>
        public byte[] ToArray(object o)
        {
            _error_message = string.Empty;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, o);
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                _error_message = "ToArray : " + e.Message;
                return new byte[0];
            }
        }

        /// <summary>
        /// The object the bytes hold; null for null, empty or unreadable bytes.
        /// </summary>
        public object FromArray(byte[] data)
        {
            _error_message = string.Empty;
            if (data == null || data.Length == 0)
            {
                _error_message = "FromArray : no data";
                return null;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    return new BinaryFormatter() { Binder = LibraryTypesOnly ? new LibraryTypesBinder() : null }.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                _error_message = "FromArray : " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Writes the object to the file; an existing file is replaced only when overwrite is true.
        /// </summary>
        public bool ToDisk(string filename, object o, bool overwrite)
        {
            _error_message = string.Empty;
            try
            {
                if (!overwrite && System.IO.File.Exists(filename))
                {
                    _error_message = "ToDisk : file exists, " + filename;
                    return false;
                }
                using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    new BinaryFormatter().Serialize(stream, o);
                }
                return true;
            }
            catch (Exception e)
            {
                _error_message = "ToDisk : " + filename + ", " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// The object the file holds; null when the file is missing or unreadable.
        /// </summary>
        public object FromDisk(string filename)
        {
            _error_message = string.Empty;
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                _error_message = "FromDisk : " + filename + ", " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// A deep copy, made by serializing the object and reading it back; null when that fails.
        /// </summary>
        public object CloneObject(object o)
        {
            byte[] data = ToArray(o);
            return _error_message.Length == 0 ? FromArray(data) : null;
        }

        #endregion

        #region LibraryTypesBinder

        /// <summary>
        /// Binds a type only when it, its element type and its generic arguments are primitives, enums,
        /// strings, types of this library or one of the framework types listed here; any other type is
        /// refused with a SerializationException.
        /// </summary>
        private class LibraryTypesBinder : SerializationBinder
        {
            private static readonly Type[] _framework_types = { typeof(object), typeof(Uri), typeof(Guid), typeof(System.Drawing.Size), typeof(System.Drawing.Point), typeof(Nullable<>), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !_IsAllowed(type))
                    throw new SerializationException("Type not allowed, " + typeName);
                return type;
            }

            private static bool _IsAllowed(Type type)
            {
                if (type.HasElementType)
                    return _IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    return _IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(_IsAllowed);
                // A dictionary carries its key comparer: the framework's own default comparers are read too.
                bool is_default_comparer = type.Assembly == typeof(object).Assembly && type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>);
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Assembly == typeof(Serialize).Assembly || _framework_types.Contains(type) || is_default_comparer;
            }
        }

        #endregion
    }
}

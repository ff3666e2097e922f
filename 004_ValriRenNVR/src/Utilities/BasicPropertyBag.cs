using ValriRen.Utilities.XML.Binary;//DLL name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Defines a class object that can easily store name and value pairs.
    /// </summary>
    [Serializable]
    public class BasicPropertyBag
    {
        /// <summary>
        /// Dictionary to set and get property names and values.
        /// </summary>
        private Dictionary<string, object> _properties = new Dictionary<string, object>();
        /// <summary>
        /// Object to perform thread locking on.  Used to ensure thread safety.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public BasicPropertyBag()
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="properties">Instance of a BasicPropertyBag class containing data to add to this new BasicPropertyBag object.</param>
        public BasicPropertyBag( BasicPropertyBag properties )
        {
            // Copies entries one at a time, taking the source's lock for each read.
            Add( properties );
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dictionary">Dictionary containing data to add to this new BasicPropertyBag object.</param>
        public BasicPropertyBag( Dictionary<string, string> dictionary )
        {
            Add( dictionary );
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dictionary">Dictionary containing data to add to this new BasicPropertyBag object.</param>
        public BasicPropertyBag( Dictionary<string, object> dictionary )
        {
            Add( dictionary );
        }

        /// <summary>
        /// Method to create the thread locking objet that is use to ensure thread saftey.
        /// </summary>
        private void _CreateSyncObject()
        {
            // The lock object is recreated when null, which covers an instance whose _sync was not
            // restored on deserialisation.
            if ( _sync == null )
                _sync = new Object();
        }

        /// <summary>
        /// Method to clear all saved name and property pairs from this instance of a BasicPropertyBag object.
        /// </summary>
        public void Clear()
        {
            _CreateSyncObject();
            lock ( _sync )
            {
                _properties.Clear();
            }
        }

        /// <summary>
        /// Method to get the number of name and property pairs stored in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <returns>The number of name and property pairs stored in this instance of a BasicPropertyBag object.</returns>
        public int Count()
        {
            int _count = 0;
            _CreateSyncObject();
            lock ( _sync )
            {
                _count = _properties.Count;
            }
            return _count;
        }

        /// <summary>
        /// Method to set a name and property pair in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the property.</param>
        /// <param name="data">Value of the data.</param>
        public void Set( string property_name, object data )
        {
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrEmpty( property_name ) )
                    _properties[property_name.ToLower()] = data;
            }
        }

        /// <summary>
        /// Method to set the value of a name and property pair, but only if it already exists in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair.</param>
        /// <param name="data">Value to set for the name and property pair.</param>
        /// <returns>True if the name and property pair already exists in this instance of a BasicPropertyBag object, false if not.</returns>
        public bool SetIfExists( string property_name, object data )
        {
            bool result = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrEmpty( property_name ) )
                {
                    // Existence is tested and the value written inside one lock, so no other
                    // thread can remove the entry in between.
                    result = _properties.ContainsKey( property_name.ToLower() );
                    if ( result )
                        _properties[property_name.ToLower()] = data;
                }
            }
            return result;
        }

        /// <summary>
        /// Method to set a name and property pair in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair.</param>
        /// <param name="data">Value to set for the name and property pair.</param>
        public void SetPrivate( string property_name, object data )
        {
            // The value is kept as the byte array produced by the serializer; only GetPrivate
            // turns it back into an object.
            Serialize serializer = new Serialize();
            Set( property_name, serializer.ToArray( data ) );
        }
        
        /// <summary>
        /// Method to get a value of a name and property pair in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair to retrieve.</param>
        /// <returns>The value stored in the name and property pair.</returns>
        public object Get( string property_name )
        {
            object data = null;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrEmpty( property_name ) )
                {
                    // A missing name and a name stored with a null value both yield null here.
                    if ( _properties.ContainsKey( property_name.ToLower() ) )
                        data = _properties[property_name.ToLower()];
                }
            }
            return data;
        }

        /// <summary>
        /// Method to get a value of a name and property pair in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair to retrieve.</param>
        /// <param name="default_value">Default value that will be returned if no name and property pair is found.</param>
        /// <returns>The value stored in the name and property pair, if not found returns the specified default value.</returns>
        public object Get( string property_name, object default_value )
        {
            object data = default_value;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrEmpty( property_name ) )
                {
                    if ( _properties.ContainsKey( property_name.ToLower() ) )
                        data = _properties[property_name.ToLower()];
                }
            }
            return data;
        }

        /// <summary>
        /// Method to retrieve the value as a string for the specified name and property pair.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair to retrieve.</param>
        /// <param name="default_value">Default value that will be returned if no name and property pair is found.</param>
        /// <returns>The value stored in the name and property pair, if not found returns the specified default value.</returns>
        public string GetAsString( string property_name, string default_value )
        {
            string data = default_value;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrEmpty( property_name ) )
                {
                    if ( _properties.ContainsKey( property_name.ToLower() ) )
                    {
                        // A stored null is treated like a missing entry and gives the default.
                        if ( _properties[property_name.ToLower()] != null )
                            data = _properties[property_name.ToLower()].ToString();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Method to get a value of a name and property pair in this instance of a BasicPropertyBag object.  Since the value is returned as
        /// a particular type, its value is not boxed, so it remains as a single unit.
        /// </summary>
        /// <note>Useful for value types such as int, float, double, byte, char, bool.</note>
        /// <typeparam name="T">Type that the name and property pair is expected to be.</typeparam>
        /// <param name="property_name">Name of the name and property pair to retrieve.</param>
        /// <param name="default_value">Default value that will be returned if no name and property pair is found.</param>
        /// <returns>The value stored in the name and property pair, if not found returns the specified default value.</returns>
        public T Get<T>( string property_name, T default_value )
        {
            T data = default_value;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrEmpty( property_name ) )
                {
                    if ( _properties.ContainsKey( property_name.ToLower() ) )
                    {
                        try
                        {
                            // A cast that fails, including a null stored for a value type, is
                            // swallowed and the default is returned.
                            data = (T)_properties[property_name.ToLower()];
                        }
                        catch ( Exception) 
                        { 
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Method to search for a text value amongst all the values of all the name and property pairs stored in this
        /// instance of a BasicPropertyBag object and replaces any matches with the specified text. Only works for value types of string.
        /// </summary>
        /// <param name="find">String to search for.</param>
        /// <param name="replace">String to replace found strings with.</param>
        /// <returns>True if any strings were replaced, false if not.</returns>
        public bool ReplaceIfString( string find, string replace )
        {
            bool changed = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                // Keys are copied first because assigning to the dictionary while enumerating its
                // Keys would throw.
                List<string> keys = _properties.Keys.ToList();
                foreach ( string key in keys )
                {
                    if ( _properties[key] is string )
                    {
                        // Matching is ordinal and case-sensitive.
                        if ( ( (string)_properties[key] ).Contains( find ) )
                        {
                            _properties[key] = ( (string)_properties[key] ).Replace( find, replace );
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }
        
        /// <summary>
        /// Method to retrieve a value for a name and property pair previously stored into this instance of a BasicPropertyBag object
        /// using the SetPrivate method.
        /// </summary>
        /// <typeparam name="T">Type that the data will be returned as.</typeparam>
        /// <param name="property_name">Name and property pair to retrieve.</param>
        /// <param name="default_value">Value to default to if the name and property pair doesn't exist or has an error while retrieving.</param>
        /// <returns>The value for the name and property pair or the specified default value.</returns>
        public T GetPrivate<T>( string property_name, T default_value )
        {
            T result = default_value;
            // Get takes the lock itself; the value is fetched before this method's own lock is
            // entered.
            object data = Get( property_name );
            //This is required because if the value is saved is serialized.
            lock ( _sync )
            {
                if ( data != null )
                {
                    // Only byte arrays are deserialised; a value stored through Set with any other
                    // type gives the default.
                    if ( data.GetType() == typeof( byte[] ) )
                    {
                        try
                        {
                            Serialize serializer = new Serialize();
                            result = (T)serializer.FromArray( (byte[])data );
                        }
                        catch ( Exception) 
                        { 
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Method to determine if a name and property pari exists in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair to check.</param>
        /// <returns>True if the name and property pair exists, false if not.</returns>
        public bool Exists( string property_name )
        {
            bool result = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                // The name is lower-cased like Set, so lookups ignore case.
                result = _properties.ContainsKey( property_name.ToLower() );
            }
            return result;
        }

        /// <summary>
        /// Method to determine if a name and property pair exists in this instance of a BasicPropertyBag object, and if the
        /// value associated with it is not null.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair to check.</param>
        /// <returns>True if the name and property pair exists and the value is not null, false if the name and property pair does
        /// not exist or its value is null.</returns>
        public bool ValueExists( string property_name )
        {
            // The check and the value read use separate locks, so the entry can be removed between
            // them.
            bool result = Exists( property_name );
            lock ( _sync )
            {
                if ( result )
                {
                    result = _properties[property_name.ToLower()] != null;
                }
            }
            return result;
        }

        /// <summary>
        /// Method to remove a name and property pair from this instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="property_name">Name of the name and property pair to remove.</param>
        public void Remove( string property_name )
        {
            _CreateSyncObject();
            lock ( _sync )
            {
                _properties.Remove( property_name.ToLower() );
            }
        }

        /// <summary>
        /// Method to get a list of the names of the name and property pairs stored in this instance of a BasicPropertyBag object.
        /// </summary>
        /// <returns>List of the names of the name and property pairs stored in this instance of a BasicPropertyBag object.</returns>
        public List<string> GetNames()
        {
            List<string> names = new List<string>();
            _CreateSyncObject();
            lock ( _sync )
            {
                foreach ( string name in _properties.Keys )
                {
                    names.Add( name );
                }
            }
            return names;
        }

        /// <summary>
        /// Method to determine if a specified string exists in any of the names of the name and property pairs stored in this
        /// instance of a BasicPropertyBag object.
        /// </summary>
        /// <param name="text">String to look for in the name of the pairs.</param>
        /// <returns>True if atleast one name of a name and property pair has the specified string in it, false if not.</returns>
        public bool NameContains( string text )
        {
            bool result = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !String.IsNullOrWhiteSpace( text ) )
                {
                    foreach ( string name in _properties.Keys )
                    {
                        if ( !String.IsNullOrWhiteSpace( name ) )
                        {
                            // Names are stored lower-case, so text containing capitals never
                            // matches.
                            result = name.Contains( text );
                            if ( result )
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Method to add name and property pairs from the specified instance of a BasicPropertyBag object to this instance.
        /// </summary>
        /// <param name="properties">Instance of a BasicPropertyBag object to copy the name and property pairs from.</param>
        public void Add( BasicPropertyBag properties )
        {
            List<String> names = properties.GetNames();
            foreach ( string name in names )
            {
                Set( name, properties.Get( name ) );
            }
        }

        /// <summary>
        /// Method to add name and property pairs from the specified instance of a BasicPropertyBag object to this instance.
        /// </summary>
        /// <param name="properties">Instance of a BasicPropertyBag object to copy the name and property pairs from.</param>
        /// <param name="overwrite">True to overwrite any existing duplicate name and property pairs in this instance with those in the
        /// properties instance, false to not overwrite duplicates.</param>
        public void Add( BasicPropertyBag properties, bool overwrite )
        {
            // Each name is checked and written in separate calls, so the overwrite rule is not
            // atomic against other threads.
            List<String> names = properties.GetNames();
            foreach ( string name in names )
            {
                if ( overwrite )
                    Set( name, properties.Get( name ) );
                else
                {
                    if ( !Exists( name ) )
                        Set( name, properties.Get( name ) );
                }
            }
        }

        /// <summary>
        /// Method to add name and property pairs from the specified instance of a Dictionary<string, string> object to this BasicPropertyBag instance.
        /// </summary>
        /// <param name="dictionary">Dictionary to copy the name and property pairs from.</param>
        public void Add( Dictionary<string, string> dictionary )
        {
            foreach ( KeyValuePair<string, string> kvp in dictionary )
            {
                Set( kvp.Key, kvp.Value );
            }
        }

        /// <summary>
        /// Method to add name and property pairs from the specified instance of a Dictionary<string, object> object to this BasicPropertyBag instance.
        /// </summary>
        /// <param name="dictionary">Dictionary to copy the name and property pairs from.</param>
        public void Add( Dictionary<string, object> dictionary )
        {
            foreach ( KeyValuePair<string, object> kvp in dictionary )
            {
                Set( kvp.Key, kvp.Value );
            }
        }

        /// <summary>
        /// Method to convert all the name and property pairs in this instance of a BasicPropertyBag to a string representation.
        /// </summary>
        /// <returns>String containing all the name and property pairs in this instance of a BasicPropertyBag object.</returns>
        public override string ToString()
        {
            return _ToString( " : ", Environment.NewLine );
        }

        /// <summary>
        /// Method to convert all the name and property pairs in this instance of a BasicPropertyBag to a string representation.
        /// </summary>
        /// <param name="delimiter">Delimiter to separate the name and value in the returned string.</param>
        /// <param name="line_seperator">Delimiter to separate name and value pairs in the returned string.</param>
        /// <returns>String containing all the name and property pairs in this instance of a BasicPropertyBag object.</returns>
        public string ToString( string delimiter, string line_seperator )
        {
            return _ToString( delimiter, line_seperator );
        }

        /// <summary>
        /// Method to convert all the name and property pairs in this instance of a BasicPropertyBag to a string representation.
        /// </summary>
        /// <param name="delimiter">Delimiter to separate the name and value in the returned string.</param>
        /// <param name="line_seperator">Delimiter to separate name and value pairs in the returned string.</param>
        /// <returns>String containing all the name and property pairs in this instance of a BasicPropertyBag object.</returns>
        private string _ToString( string delimiter, string line_seperator )
        {
            string data = String.Empty;
            List<String> lines = GetNames();
            foreach ( string line in lines )
            {
                if ( !String.IsNullOrEmpty( data ) )
                    data += line_seperator;
                // Each value is read again by name; a stored null value is written as an empty
                // string.
                data += line + delimiter + Convert.ToString( Get( line ) );
            }
            return data;
        }

        /// <summary>
        /// Method to convert all the name and property pairs in this instance of a BasicPropertyBag into a binary format.
        /// </summary>
        /// <returns></returns>
        public byte[] ToBinary()
        {
            byte[] data = new byte[0];
            Serialize serializer = new Serialize();
            _CreateSyncObject();
            lock ( _sync )
            {
                // The whole object, including _sync, is serialised under the lock so the
                // dictionary does not change mid-write.
                data = serializer.ToArray( this );
            }
            return data;
        }

        /// <summary>
        /// Method to convert the specified binary array into a BasicPropertyBag object.
        /// </summary>
        /// <param name="data">Data to convert to a BasicPropertyBag object.</param>
        /// <returns>BasicPropertyBag instance containing the name and property pairs in the specified data array.</returns>
        public static BasicPropertyBag FromBinary( byte[] data )
        {
            Serialize serializer = new Serialize();
            // Returns null when the data deserialises to something other than a BasicPropertyBag.
            return serializer.FromArray( data ) as BasicPropertyBag;
        }
    }//End class.
}//End namespace.

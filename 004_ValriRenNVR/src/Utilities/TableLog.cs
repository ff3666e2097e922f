using System;
using System.Collections.Generic;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Class to log objects within a table.
    /// </summary>
    public class TableLog
    {
        /// <summary>
        /// Dictionary containing the log entries.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> _table_log = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Object to lock when synchronizing this instance of the class between threads.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// Class Constructor.
        /// </summary>
        public TableLog()
        {

        }

        /// <summary>
        /// Method to clear the contents of all table logs from this instance of the class.
        /// </summary>
        public void Clear()
        {
            // Each named table is emptied but its name is kept, so GetNames still lists it
            // afterwards.
            foreach ( string name in GetNames() )
            {
                Clear( name );
            }
        }
        
        /// <summary>
        /// Method to clear the contents of the specifed table log in this instance of the class.
        /// </summary>
        /// <param name="name">Specifies the table log to clear.</param>
        public void Clear( string name )
        {
            lock ( _sync )
            {
                if ( _table_log.ContainsKey( name ) )
                {
                    // A fresh dictionary replaces the old one, so a dictionary returned earlier by
                    // reference would not be affected; the Get methods copy entries anyway.
                    _table_log[name] = new Dictionary<string, object>();
                }
            }
        }

        /// <summary>
        /// Method to add or update an entry to a specified table with an entry and create object.
        /// </summary>
        /// <param name="name">Specifies a table to add an entry too.</param>
        /// <param name="entry">Name of entry.</param>
        /// <param name="data">Data to set for this entry.</param>
        public void Add( string name, string entry, object data )
        {
            // Null or empty table or entry names are ignored; a missing table is created on first
            // use.
            if ( !String.IsNullOrEmpty( name ) && !String.IsNullOrEmpty( entry ) )
            {
                lock ( _sync )
                {
                    if ( !_table_log.ContainsKey( name ) )
                        _table_log[name] = new Dictionary<string, object>();

                    _table_log[name][entry] = data;
                }
            }
        }

        /// <summary>
        /// Method to increment a counter for a table entry.
        /// </summary>
        /// <param name="name">Specifies a table to add an entry too.</param>
        /// <param name="entry">Name of entry.</param>
        public void Increment( string name, string entry )
        {
            if ( !String.IsNullOrEmpty( name ) && !String.IsNullOrEmpty( entry ) )
            {
                lock ( _sync )
                {
                    if ( !_table_log.ContainsKey( name ) )
                        _table_log[name] = new Dictionary<string, object>();

                    if ( !_table_log[name].ContainsKey( entry ) )
                        _table_log[name][entry] = 0ul;

                    // An entry first set through Add with another type, such as int, makes this
                    // cast throw.
                    _table_log[name][entry] = ( (ulong)_table_log[name][entry] + 1 );
                }
            }//End if name,entry strings are not empty.
        }

        /// <summary>
        /// Method to remove an entry from the specified table.
        /// </summary>
        /// <param name="name">Specifies a table to add an entry too.</param>
        /// <param name="entry">Name of entry.</param>
        public void Remove( string name, string entry )
        {
            if ( !String.IsNullOrEmpty( name ) && !String.IsNullOrEmpty( entry ) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey( name ) )
                    {
                        if ( _table_log.ContainsKey( name ) )
                        {
                            _table_log[name].Remove( entry );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to convert a specifed table into its string representation for each log entry in the table.
        /// </summary>
        /// <param name="name">Name of the table to convert.</param>
        /// <returns>THe string representation of the table.</returns>
        public string GetAsString( string name )
        {
            string result = String.Empty;
            if ( !String.IsNullOrEmpty( name ) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey( name ) )
                    {
                        // Entries with a null value are skipped entirely, so they never appear in
                        // the output.
                        foreach ( string entry in _table_log[name].Keys )
                        {
                            if ( _table_log[name][entry] != null )
                            {
                                if ( !String.IsNullOrEmpty( result ) )
                                    result += Environment.NewLine;
                                result += entry + " : " + _table_log[name][entry].ToString();
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Method to create a dictionary instance for the specified table log and convert all the entries and table names into their
        /// string respesentations.
        /// </summary>
        /// <param name="name">Name of the table to convert.</param>
        /// <returns>The string representatin of the table log as a Dictionary object.</returns>
        public Dictionary<string, string> GetAsDictionaryToString( string name )
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if ( !String.IsNullOrEmpty( name ) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey( name ) )
                    {
                        foreach ( string entry in _table_log[name].Keys )
                        {
                            if ( _table_log[name][entry] != null )
                            {
                                result[entry] = _table_log[name][entry].ToString();
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Method to convert the specified table log into a Dictionary object.
        /// </summary>
        /// <param name="name">Name of table log to convert.</param>
        /// <returns>The specifed table log the table as a Dictionary object.</returns>
        public Dictionary<string, object> GetAsDictionary( string name )
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if ( !String.IsNullOrEmpty( name ) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey( name ) )
                    {
                        foreach ( string entry in _table_log[name].Keys )
                        {
                            if ( _table_log[name][entry] != null )
                            {
                                // Copies the references into a new dictionary, so callers can
                                // change the result without touching the log.
                                result[entry] = _table_log[name][entry];
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Method to get all the table names in this instance of the class.
        /// </summary>
        /// <returns>List containing the table names.</returns>
        public List<string> GetNames()
        {
            List<string> names = new List<string>();
            lock ( _sync )
            {
                foreach ( string name in _table_log.Keys )
                {
                    names.Add( name );
                }
            }
            return names;
        }

        /// <summary>
        /// Method to get the first object that has an entry for all the tables log.
        /// </summary>
        /// <typeparam name="T">Type to cast the objects as.</typeparam>
        /// <param name="entry">Entry name to look for in all the tables.</param>
        /// <param name="obj">Object to save the found object into.</param>
        /// <returns>True if the entry was found, false if not.</returns>
        public bool GetFirst<T>( string entry, out T obj )
        {
            bool result = false;
            obj = default( T );
            if ( !String.IsNullOrEmpty( entry ) )
            {
                // Names are taken before the lock; GetNames takes the same lock, so calling it
                // inside would nest the lock but not deadlock.
                List<string> names = GetNames();
                lock ( _sync )
                {
                    // Tables are searched in dictionary enumeration order; the first table whose
                    // entry casts to T wins.
                    foreach ( string name in names )
                    {
                        // A table removed after the names were copied would make this lookup
                        // throw.
                        if ( _table_log[name].ContainsKey( entry ) )
                        {
                            try
                            {
                                obj = (T)_table_log[name][entry];
                                result = true;
                            }
                            catch ( Exception) 
                            { 
                                // A failed cast does not stop the search; later tables are still
                                // tried.
                                obj = default( T );
                            }
                        }
                        if ( result )
                        {
                            break;
                        }
                    }//End foreach.
                }//End lock.
            }//End if entry is not empty string.
            return result;
        }
    }//End class.
}//End namespace.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace ValriRen.Database
{
    /// <summary>
    /// One OleDb connection to an Access index file (the legacy sgindex.mdb) with the queries the
    /// index uses. Values always go in as OleDb parameters. Errors land in ErrorMessage and give
    /// false; only OpenConnection throws. The Jet provider exists only on Windows.
    /// </summary>
    public class OleDbWrapperEx
    {
        #region Declarations
        private OleDbConnection _connection = null;
        #endregion

        #region Properties
        public string DatabaseFile { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The insert query BuildAddQuery made; Add runs it.
        /// </summary>
        public string QueryString { get; set; }

        /// <summary>
        /// The fields of QueryString, in its parameter order, with their OleDb types.
        /// </summary>
        public Dictionary<string, OleDbType> FieldsSchema { get; set; }
        #endregion

        #region Constructor
        public OleDbWrapperEx()
        {
            DatabaseFile = string.Empty;
            ErrorMessage = string.Empty;
            QueryString = string.Empty;
            FieldsSchema = new Dictionary<string, OleDbType>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens DatabaseFile; throws when the provider or the file cannot be opened.
        /// </summary>
        public void OpenConnection()
        {
            CloseConnection();
            _connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DatabaseFile);
            _connection.Open();
        }

        public void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection = null;
            }
        }

        /// <summary>
        /// Builds the insert query of table for the fields of record, with each field's type taken
        /// from its value.
        /// </summary>
        public bool BuildAddQuery(string table, Hashtable record)
        {
            Dictionary<string, OleDbType> schema = new Dictionary<string, OleDbType>();
            foreach (DictionaryEntry field in record)
            {
                schema[field.Key.ToString()] = _GetOleDbType(field.Value);
            }

            bool result = schema.Count > 0;
            if (result)
            {
                FieldsSchema = schema;
                QueryString = "INSERT INTO [" + table + "] (" + string.Join(", ", schema.Keys.Select(k => "[" + k + "]"))
                    + ") VALUES (" + string.Join(", ", schema.Keys.Select(k => "?")) + ")";
                ErrorMessage = string.Empty;
            }
            else
                ErrorMessage = "BuildAddQuery, no fields given for " + table;

            return result;
        }

        /// <summary>
        /// Runs QueryString with the values of record for the fields of FieldsSchema.
        /// </summary>
        public bool Add(Hashtable record)
        {
            return _Execute(QueryString, FieldsSchema.Select(f => _CreateParameter(f.Key, f.Value, record[f.Key])));
        }

        /// <summary>
        /// Fills rows with the result of sql; rows is an empty table when the query fails.
        /// </summary>
        public bool Find(string sql, ref DataTable rows)
        {
            rows = new DataTable();
            bool result = false;
            try
            {
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _connection))
                {
                    adapter.Fill(rows);
                }

                ErrorMessage = string.Empty;
                result = true;
            }
            catch (Exception e)
            {
                ErrorMessage = "Find, " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// The id the last insert on this connection gave; -1 with ErrorMessage set on failure.
        /// </summary>
        public long GetLastAutoIncrement()
        {
            long result = -1;
            try
            {
                using (OleDbCommand command = new OleDbCommand("SELECT @@IDENTITY", _connection))
                {
                    result = Convert.ToInt64(command.ExecuteScalar());
                }

                ErrorMessage = string.Empty;
            }
            catch (Exception e)
            {
                ErrorMessage = "GetLastAutoIncrement, " + e.Message;
            }

            return result;
        }

        public bool Delete(string table, string id_field, int id)
        {
            return _Execute("DELETE FROM [" + table + "] WHERE [" + id_field + "] = ?", new[] { _CreateParameter(id_field, OleDbType.Integer, id) });
        }

        /// <summary>
        /// Sets the fields of values on the row whose id_field is id.
        /// </summary>
        public bool Edit(string table, string id_field, int id, Hashtable values)
        {
            List<OleDbParameter> parameters = new List<OleDbParameter>();
            List<string> assignments = new List<string>();
            foreach (DictionaryEntry field in values)
            {
                assignments.Add("[" + field.Key + "] = ?");
                parameters.Add(_CreateParameter(field.Key.ToString(), _GetOleDbType(field.Value), field.Value));
            }

            parameters.Add(_CreateParameter(id_field, OleDbType.Integer, id));
            return _Execute("UPDATE [" + table + "] SET " + string.Join(", ", assignments) + " WHERE [" + id_field + "] = ?", parameters);
        }
        #endregion

        #region Private Methods
        private bool _Execute(string sql, IEnumerable<OleDbParameter> parameters)
        {
            bool result = false;
            try
            {
                using (OleDbCommand command = new OleDbCommand(sql, _connection))
                {
                    foreach (OleDbParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    command.ExecuteNonQuery();
                }

                ErrorMessage = string.Empty;
                result = true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }

            return result;
        }

        private static OleDbParameter _CreateParameter(string name, OleDbType type, object value)
        {
            OleDbParameter parameter = new OleDbParameter("@" + name, type);
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        private static OleDbType _GetOleDbType(object value)
        {
            if (value is int) return OleDbType.Integer;
            if (value is long || value is double || value is float) return OleDbType.Double;
            if (value is short) return OleDbType.SmallInt;
            if (value is byte) return OleDbType.UnsignedTinyInt;
            if (value is bool) return OleDbType.Boolean;
            if (value is DateTime) return OleDbType.Date;
            if (value is decimal) return OleDbType.Currency;
            return OleDbType.VarWChar;
        }
        #endregion
    }
}

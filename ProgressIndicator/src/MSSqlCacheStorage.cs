/*
 * Keeps cache entries as rows of a SQL Server table, each with a string key, a value text and an
 * expiry time in FailureTime. Every operation goes through UsingSqlCommand, which opens a new
 * connection for each call, so the connection string is the only state an instance holds. HasKey
 * and Get see a row only while its FailureTime is not before now. When Add finds an expired row,
 * it first deletes every expired row. The generic overloads turn objects into JSON with
 * Newtonsoft.Json and back, and the table must exist, which Init creates when it is missing.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;

namespace ProgressIndicator
{ 
    public class MSSqlCacheStorage : ICacheStorage
    {
        #region Fields and Properties
        /// <summary>
        /// The connection string is the only state kept; no connection stays open between calls.
        /// </summary>
        private readonly string _connString;
        #endregion



        #region Init Instance
        public MSSqlCacheStorage(string connString)
        {
            _connString = connString;
        }
        #endregion



        #region Public Methods
        /// <summary>
        /// Returns (true, null) on success or (false, message) instead of throwing; calling it
        /// again does nothing when the table already exists.
        /// </summary>
        public Tuple<bool, string> Init()
        {
            try
            {
                // UsingSqlCommand prints and rethrows any error, so the catch below reports it.
                UsingSqlCommand(cmd =>
                {
                    // The [Key] primary key already keeps keys unique, and the FailureTime index
                    // matches the expiry range filters used by reads and ClearFailureData.
                    cmd.CommandText = @"
                        IF OBJECT_ID('dbo.MSSqlCacheStorage') IS NULL
                        BEGIN
	                        CREATE TABLE MSSqlCacheStorage(
		                        [Key] VARCHAR(128) NOT NULL PRIMARY KEY,
		                        [Value] NVARCHAR(MAX) NULL,
		                        [FailureTime] DATETIME NOT NULL,
		                        [Status] TINYINT NOT NULL DEFAULT(0),
		                        [ErrorMessage] NVARCHAR(MAX) NULL
	                        )

	                        EXEC('CREATE UNIQUE INDEX [UIX_MSSQLCACHESTORAGE] ON MSSqlCacheStorage([Key] ASC)')
	                        EXEC('CREATE INDEX [IDX_MSSQLCACHESTORAGE_FAILURETIME] ON MSSqlCacheStorage([FailureTime] ASC)')
                        END";
                    cmd.ExecuteNonQuery();
                });
                return new Tuple<bool, string>(true, null);
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
        }

        public bool HasKey(string key)
        {
            object obj = null;
            bool hasKey = false;
            UsingSqlCommand(cmd =>
            {
                cmd.Parameters.Add(new SqlParameter("@Key", key));
                cmd.Parameters.Add(new SqlParameter("@Time", DateTime.Now));
                cmd.CommandText = "SELECT FailureTime FROM MSSqlCacheStorage WHERE [Key] = @Key AND FailureTime >= @Time";
                obj = cmd.ExecuteScalar();
                hasKey = obj != null && !obj.Equals(DBNull.Value);

                if (hasKey)
                {
                    // The row already passed FailureTime >= @Time, so this branch is taken only if
                    // it expires between the query and this check; ClearFailureData then deletes
                    // every expired row.
                    if (Convert.ToDateTime(obj) < DateTime.Now)
                    {
                        ClearFailureData(cmd);
                    }
                }
            });
            // Gives the same value as hasKey.
            return obj != null && !obj.Equals(DBNull.Value);
        }

        /// <summary>
        /// Returns null when there is no live row for the key or its Value is NULL.
        /// </summary>
        public string Get(string key)
        {
            object obj = null;
            string str = null;
            UsingSqlCommand(cmd =>
            {
                cmd.Parameters.Add(new SqlParameter("@Key", key));
                cmd.Parameters.Add(new SqlParameter("@Time", DateTime.Now));
                cmd.CommandText = "SELECT Value FROM MSSqlCacheStorage WHERE [Key] = @Key AND FailureTime >= @Time";
                obj = cmd.ExecuteScalar();
                if (obj != null && !obj.Equals(DBNull.Value))
                {
                    str = obj.ToString();
                }
            });

            return str;
        }

        public T Get<T>(string key) where T : new()
        {
            string value = Get(key);
            // A missing, expired or empty value gives new T() rather than null, so
            // ProgressIndicator.Get receives an empty list.
            return !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<T>(value) : new T();
        }

        public void Add(string key, string value, int durationMinute)
        {
            // A duration of zero or less keeps the row for 100 years; for example, 30 gives an
            // expiry 30 minutes from now.
            DateTime durationTime = durationMinute > 0 ? DateTime.Now.AddMinutes(durationMinute) : DateTime.Now.AddYears(100);
            object obj = null;

            UsingSqlCommand(cmd =>
            {
                cmd.Parameters.Add(new SqlParameter("@Key", key));
                // Unlike HasKey, there is no time filter here, so an expired row is found and
                // cleared below instead of colliding with the insert.
                cmd.CommandText = "SELECT FailureTime FROM MSSqlCacheStorage WHERE [Key] = @Key";
                obj = cmd.ExecuteScalar();

                bool hasKey = obj != null && !obj.Equals(DBNull.Value);

                // An expired row is cleared so the insert can reuse its key; a live row makes this
                // throw, and UsingSqlCommand prints that error and passes it to the caller.
                if (hasKey && Convert.ToDateTime(obj) < DateTime.Now)
                    ClearFailureData(cmd);
                else if (hasKey)
                    throw new Exception("Key already exists and cannot be inserted !");

                // The @Key parameter added for the SELECT is still on the command and is reused by
                // the INSERT.
                cmd.CommandText = "INSERT INTO MSSqlCacheStorage([Key],[Value],[FailureTime]) VALUES(@Key,@Value,@FailureTime)";
                cmd.Parameters.Add(new SqlParameter("@Value", value));
                cmd.Parameters.Add(new SqlParameter("@FailureTime", durationTime));
                cmd.ExecuteNonQuery();
            });
        }

        public void Add<T>(string key, T value, int durationMinute) where T : new()
        {
            string jsonValue = JsonConvert.SerializeObject(value);
            Add(key, jsonValue, durationMinute);
        }

        /// <summary>
        /// Changes only Value; FailureTime keeps the expiry set by Add. A missing key does nothing
        /// and raises no error. The check has no time filter, so an expired row is still updated,
        /// but Get and HasKey will not return it.
        /// </summary>
        public void Update(string key, string value)
        {
            UsingSqlCommand(cmd =>
            {
                cmd.Parameters.Add(new SqlParameter("@Key", key));
                cmd.CommandText = "SELECT FailureTime FROM MSSqlCacheStorage WHERE [Key] = @Key";
                object obj = cmd.ExecuteScalar();

                bool hasKey = obj != null && !obj.Equals(DBNull.Value);
                if (hasKey)
                {
                    cmd.CommandText = "UPDATE MSSqlCacheStorage SET Value = @Value WHERE [Key] = @Key";
                    cmd.Parameters.Add(new SqlParameter("@Value", value));
                    cmd.ExecuteNonQuery();
                }
            });
        }

        public void Update<T>(string key, T value) where T : new()
        {
            string jsonValue = JsonConvert.SerializeObject(value);
            Update(key, jsonValue);
        }

        /// <summary>
        /// Deleting a key that does not exist raises no error.
        /// </summary>
        public void Delete(string key)
        {
            UsingSqlCommand(cmd =>
            {
                cmd.Parameters.Add(new SqlParameter("@Key", key));
                cmd.CommandText = "DELETE FROM MSSqlCacheStorage WHERE [Key] = @Key";
                cmd.ExecuteNonQuery();
            });

        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Deletes all expired rows, not only the caller's key. It overwrites the shared command's
        /// CommandText, so a caller that continues, as Add does, must set CommandText again.
        /// </summary>
        private void ClearFailureData(SqlCommand cmd)
        {
            cmd.CommandText = "DELETE FROM MSSqlCacheStorage WHERE FailureTime < @NowTime";
            cmd.Parameters.AddWithValue("@NowTime", DateTime.Now);
            cmd.ExecuteNonQuery();
        }

        //手动控制关闭
        private void UsingSqlCommand(Action<SqlCommand> action)
        {
            // Every call opens its own connection; an exception inside the action is printed and
            // rethrown to the caller.
            using (SqlConnection sqlConnect = new SqlConnection(_connString))
            {
                // The command is bound to this call's connection only; if the action throws, the
                // using blocks still dispose both.
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = sqlConnect;
                    try
                    {
                        sqlConnect.Open();
                        action(cmd);
                        sqlConnect.Close();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        throw;
                    }
                }
            }
        }
        #endregion
    }
}

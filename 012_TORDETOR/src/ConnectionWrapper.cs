using System;

using System.Data.SQLite;
using System.Data;
using System.Collections;
using weldaVo.Utilities;
using System.Text;
using weldaVo.iwObjects;
using System.Collections.Generic;

namespace TORDETOR
{
	/// <summary>
	/// Wraps one SQLite connection and caches one prepared command per distinct command text for
	/// reuse. Every query error is logged and turned into a default return value rather than
	/// thrown.
	/// </summary>
	public class ConnectionWrapper : IConnection, IDisposable
	{
		// This dictionary has all the commands and the command text.
        private readonly Dictionary<string, SQLiteCommand> m_oCommands = new Dictionary<string, SQLiteCommand>();
		
		// The connection used in this class
        private readonly SQLiteConnection m_oConnection;

		/// <summary>
		/// Constructor taking in the connection which this class uses
		/// </summary>
		/// <param name="connection"></param>
		private ConnectionWrapper(SQLiteConnection connection)
		{
			m_oConnection = connection;
		}

		#region Public Methods

		/// <summary>
		/// A static get instance method to create this class.
		/// </summary>
		/// <param name="connection">The SQLite connection passed in is assumed to be created</param>
		/// <returns></returns>
		public static ConnectionWrapper GetInstance(SQLiteConnection connection)
		{
			return new ConnectionWrapper(connection);
		}

		/// <summary>
		/// Simple method to create a command and return it.
		/// </summary>
		/// <returns></returns>
		public object CreateCommand()
		{
			return m_oConnection.CreateCommand();
		}

		/// <summary>
		/// This method takes in a simple command / query and executes it in the database.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <returns></returns>
		public int ExecuteNonQuery(string sCommandText)
		{
			using (SQLiteCommand commandObject = m_oConnection.CreateCommand())
			{
				commandObject.Connection = m_oConnection;
				commandObject.CommandText = sCommandText;
                Log.Info(sCommandText);
                // Returns -1 when execution fails, since the error is only logged.
                return SafeExecuteNonQuery(commandObject);
			}
		}

		/// <summary>
		/// Simplest method to execute a command and return the integer value that the command would return if one is expected.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public int ExecuteNonQuery(string sCommandText, ParametersBuilder parameters)
		{
			// Get the prepared command
			SQLiteCommand commandObject = GetCommand(sCommandText, parameters);
            Log.Info(sCommandText);

			// Lists only parameters that have a value; null and DBNull values are left out of the
			// log.
			StringBuilder sb = new StringBuilder("Parameters (  ");
			foreach (SQLiteParameter param in parameters)
			{
				if (param.Value != null && param.Value != DBNull.Value)
				{
					sb.Append(param.ParameterName + " = " + param.Value.ToString() + ",\n");
				}
			}
			// Drops the trailing ",\n" of the last entry. When no parameter is listed, this
			// instead removes two characters of the opening text.
			sb.Remove(sb.Length - 2, 2);
			sb.AppendLine(" )");

            Log.Debug(sb.ToString());

            return SafeExecuteNonQuery(commandObject);
		}

        /// <summary>
        /// Returns -1 on any failure so callers can tell an error from a count of zero rows.
        /// </summary>
        private int SafeExecuteNonQuery(SQLiteCommand commandObject)
        {
            int nRetVal = -1;
            try
            {
                nRetVal = commandObject.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
            }

            return nRetVal;
        }

		/// <summary>
        /// This method checks to see if there are any rows returned from the given query with all the params passed in.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="oParams"></param>
		/// <returns></returns>
		public bool AnyRowsReturned(string sCommandText, ParametersBuilder oParams)
		{
			bool bRetVal = false;
			try
			{
				// The command comes from the cache and is not disposed here; only the reader is.
				using (SQLiteDataReader reader = GetCommand(sCommandText, oParams).ExecuteReader())
				{
					bRetVal = reader.Read();
					reader.Close();
				}
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			return bRetVal;
		}

		/// <summary>
		/// Returns back a dataset from the given query.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="oParams"></param>
		/// <returns></returns>
		public DataSet GetDataSet(string sCommandText, ParametersBuilder oParams)
		{
			DataSet ds = null;
			try
			{
				// Returns null when the query fails, and an empty DataSet when it returns no rows.
				using (SQLiteDataAdapter adp = new SQLiteDataAdapter(GetCommand(sCommandText, oParams)))
				{
					ds = new DataSet();
					adp.Fill(ds);
				}
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			return ds;
		}

		/// <summary>
		/// A simple generic method that can run any select query and get any property required.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="oParams"></param>
		/// <param name="propertiesToReturn"></param>
		/// <param name="outProperties"></param>
		/// <returns></returns>
		public bool RunSelectCommand(string command, ParametersBuilder oParams, string[] propertiesToReturn, out Hashtable outProperties)
		{
			outProperties = null;

			SQLiteCommand sqliteCommand = GetCommand(command, oParams);
			try
			{
				using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
				{
					// When several rows match, the values of the last row readable without error
					// are returned.
					while (reader.Read())
					{
						try
						{
							Hashtable retVals = new Hashtable();
							foreach (string prop in propertiesToReturn)
							{
								// A missing column throws into the inner catch, so that row is
								// skipped and any earlier row's values are kept.
								retVals.Add(prop, reader[prop].ToString());
							}
							outProperties = retVals;
						}
						catch (Exception ex)
						{
                            WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
						}
					}
				}
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}

			// True only when at least one row gave every requested property.
			return (outProperties != null);
		}

		/// <summary>
        /// Runs the given query and returns the value of the property name passed in, works only for samll values as of now.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="oParams"></param>
		/// <param name="sSIDPropertyName"></param>
		/// <returns></returns>
		public int GetValueAsInt(string sCommandText, ParametersBuilder oParams, string sSIDPropertyName)
		{
			int nSID;
			// Returns -1 when the value is empty, not numeric, or the query failed.
			if (false == int.TryParse(GetValue(sCommandText, oParams, sSIDPropertyName), out nSID))
			{
				return -1;
			}

			return nSID;
		}

		/// <summary>
		/// Returns the value of the property from the given SID, with no other conditions passed, ie., the command is executed with no parameters.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="sSIDPropertyName"></param>
		/// <returns></returns>
		public string GetValue(string sCommandText, string sSIDPropertyName)
		{
			return GetValue(sCommandText, ParametersBuilder.Empty, sSIDPropertyName);
		}

		/// <summary>
		/// Returns the value of the given property from the query + conditions passed in.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="oParams"></param>
		/// <param name="sSIDPropertyName"></param>
		/// <returns></returns>
		public string GetValue(string sCommandText, ParametersBuilder oParams, string sSIDPropertyName)
		{
			string sRetVal = string.Empty;
			try
			{
				// A null parameter set, empty command or empty property name returns an empty
				// string without running the query.
				if (!string.IsNullOrEmpty(sCommandText) && oParams != null && !string.IsNullOrEmpty(sSIDPropertyName))
				{
					using (SQLiteDataReader sqlDataReader = GetCommand(sCommandText, oParams).ExecuteReader())
					{
						// Reads every row, so the value of the last row wins; no rows leaves the
						// empty string.
						while (sqlDataReader.Read())
							sRetVal = sqlDataReader[sSIDPropertyName].ToString();
						sqlDataReader.Close();
					}
				}
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			return sRetVal;
		}

        /// <summary>
        /// New method added to adapt to the new access method of SqLite
        /// </summary>
        /// <param name="sCommandText"></param>
        /// <param name="oParams"></param>
        /// <param name="sPropertyName"></param>
        /// <returns></returns>
        public string GetValue2(string sCommandText, ParametersBuilder oParams, string sPropertyName)
        {
            string sRetVal = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(sCommandText) && oParams != null && !string.IsNullOrEmpty(sPropertyName))
                {
                    using (SQLiteDataAdapter sqlDA = new SQLiteDataAdapter(GetCommand(sCommandText, oParams)))
                    {
                        using (DataSet dataSet = new DataSet())
                        {
                            sqlDA.Fill(dataSet);
                            // Unlike GetValue, this takes the first row's value.
                            if (dataSet.Tables[0].Rows.Count > 0)
                                sRetVal = dataSet.Tables[0].Rows[0][sPropertyName].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
            }
            return sRetVal;
        }

		/// <summary>
		/// This method gets and prepares the command if already not in dictionary.
        /// This method creates command and initializes the parameters with the default values. 
        /// You will need to fill in the parameters with actual values when doing the actual inserts with data in below mentioned steps.
        /// The previous implementation created the command's text with the actual parameter values. 
        /// This slowed the inserts to SQLite database, in a very noticeble way (10x) for some reason. 
        /// The optimized implementation is:
		/// 1) For each table/command in DB to be inserted, create one command with no parameter values; 
        /// 2) Reuse the command by simply filling in the parameters with actual values. 
        ///    This will make the initial commands slow since each one gets prepared by default in dictionary addition below, 
        ///    but reinsert is now 10x faster.
		/// </summary>
		/// <param name="sCommandText"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private SQLiteCommand GetCommand(string sCommandText, ParametersBuilder parameters)
		{
			SQLiteCommand retCommand = null;

			// The command text alone is the cache key, so the same text with different parameter
			// names replaces the cached parameter list instead of adding a second command.
			if (!m_oCommands.ContainsKey(sCommandText))
			{
				// The command is new to the dictionary and needs to be prepared.
				retCommand = m_oConnection.CreateCommand();
				retCommand.CommandText = sCommandText;
				
				foreach (SQLiteParameter param in parameters)
				{
					// The caller's parameter objects are added themselves, so later edits to them
					// reach the cached command.
					retCommand.Parameters.Add(param);
				}
				retCommand.Prepare();
				
				m_oCommands.Add(sCommandText, retCommand);
			}
			else
			{
				retCommand = m_oCommands[sCommandText];
				// When the names match, only values are copied into the cached parameters, keeping
				// the prepared command intact.
				if (parameters.HasSameNames(retCommand.Parameters))
				{
					foreach (SQLiteParameter param in parameters)
					{
						retCommand.Parameters[param.ParameterName].Value = param.Value;
					}
				}
				else
				{
					// Names differ, so the parameter list is replaced; the command is not prepared
					// again here.
					retCommand.Parameters.Clear();
					foreach (SQLiteParameter param in parameters)
					{
						retCommand.Parameters.Add(param);
					}
				}
			}

			return retCommand;
		}
		
		/// <summary>
		/// This method starts a new transaction and returns the object back.
		/// </summary>
		/// <returns></returns>
		public ITransaction StartTransaction()
		{
			// The wrapper owns the new transaction; the caller must commit or roll it back.
			return new TransactionWrapper(m_oConnection.BeginTransaction());
		}

		#endregion
		
		#region IDisposable Members

		bool bDisposed = false;
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes only the cached commands; the connection belongs to the caller and stays open.
		/// </summary>
		protected virtual void Dispose(bool bDispose)
		{
			if (bDispose && !bDisposed)
			{
				foreach(KeyValuePair<string, SQLiteCommand> kvp in m_oCommands)
				{
					try
					{
						// Errors while disposing one command are ignored so the remaining commands
						// are still disposed.
						kvp.Value?.Dispose();
					}
					catch {}
				}
				m_oCommands?.Clear();
			}
			bDisposed = true;
		}

		#endregion

    }
}

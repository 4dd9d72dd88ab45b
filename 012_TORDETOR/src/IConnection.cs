using System;
using System.Collections;
using System.Data;

namespace TORDETOR
{
    /// <summary>
    /// One open database connection as the table code uses it: commands run with parameters, and
    /// errors come back as default values (-1, empty text, null) rather than exceptions.
    /// </summary>
    public interface IConnection : IDisposable
    {
        object CreateCommand();

        int ExecuteNonQuery(string sCommandText);

        int ExecuteNonQuery(string sCommandText, ParametersBuilder parameters);

        bool AnyRowsReturned(string sCommandText, ParametersBuilder oParams);

        DataSet GetDataSet(string sCommandText, ParametersBuilder oParams);

        bool RunSelectCommand(string command, ParametersBuilder oParams, string[] propertiesToReturn, out Hashtable outProperties);

        int GetValueAsInt(string sCommandText, ParametersBuilder oParams, string sSIDPropertyName);

        string GetValue(string sCommandText, string sSIDPropertyName);

        string GetValue(string sCommandText, ParametersBuilder oParams, string sSIDPropertyName);

        string GetValue2(string sCommandText, ParametersBuilder oParams, string sPropertyName);

        ITransaction StartTransaction();
    }
}

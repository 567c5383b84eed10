using System.Data;
using System.Data.SqlClient;

namespace CustomSql
{
    public static class SqlHelper
    {
        /// <param name="connection">database connection object</param>
        /// <param name="spProcedureName">sp procedure name</param>
        public static SqlCommand CreateProcedureCommand(SqlConnection connection, string spProcedureName)
        {
            // The caller owns the connection and must open it. Nothing is opened or disposed here.
            return new SqlCommand {CommandType = CommandType.StoredProcedure, CommandText = spProcedureName, Connection = connection};
        }


        /// <summary>
        /// Add sql parameter
        /// </summary>
        /// <param name="command">command we use</param>
        /// <param name="parameterName">name of parameter we want to add</param>
        /// <param name="parameterType">type of parameter we want to add</param>
        /// <param name="size">size of parameter we want to add</param>
        /// <param name="direction">direction of parameter (input, inout, output) i,o,io</param>
        /// <param name="value">value to be inserted (null, DBNull. if output parameter + filled from dataset)</param>
        public static SqlParameter AddParameter(SqlCommand command, string parameterName, SqlDbType parameterType, int size, ParameterDirection direction, object value)
        {
            // "Id" becomes "@Id". An empty name throws IndexOutOfRangeException and a null name
            // throws NullReferenceException.
            if (parameterName[0] != '@')
                parameterName = "@" + parameterName;
            // For input parameters, pass DBNull.Value to send SQL NULL. A null Value means
            // SqlClient sends no value at all.
            var parameter = new SqlParameter(parameterName, parameterType, size)
            {
                Direction = direction,
                Value = value
            };
            command.Parameters.Add(parameter);
            // The parameter is returned so that output values can be read back after the command
            // has run.
            return parameter;
        }
    }
}

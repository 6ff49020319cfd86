/*
 * Each instance reads the reporting DataSource once and resolves its provider factory, so a later
 * change to the registry file does not reach an existing instance. Every query method opens a new
 * connection and builds a command that carries the shared timeout and the given parameters, then
 * disposes both before returning. The reader methods differ: they hand the open connection to the
 * returned reader through CommandBehavior.CloseConnection, so the caller must close the reader.
 * DiscoverSpParameters calls the provider's static DeriveParameters through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using CYBEZA.Common;

namespace CYBEZA.Data
{
    /// <summary>
    /// Runs commands against the reporting data source through its ADO.NET provider factory.
    /// </summary>
    public class DbHelper
    {
        private DataSource dataSource;
        private DbProviderFactory factory;
        /// <summary>
        /// Copied into each command when it is created, so a change affects only commands built
        /// after the change.
        /// </summary>
        private int commandTimeout = 30;

        public DbHelper()
        {
            dataSource = DataSource.ReportingDataSource;
            // Fails with the registry error if the file cannot be read, and with an
            // ArgumentException if the provider name has no registered factory.
            factory = DbProviderFactories.GetFactory(dataSource.ProviderName);
        }

        /// <summary>
        /// Seconds a command may run.
        /// </summary>
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        public DbParameter CreateParameter(string name)
        {
            DbParameter parameter = factory.CreateParameter();
            parameter.ParameterName = name;
            return parameter;
        }

        public DbParameter CreateParameter(string name, object value)
        {
            DbParameter parameter = CreateParameter(name);
            // A C# null is turned into DBNull.Value so that the database receives SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        public DbParameter CreateParameter(string name, DbType type, object value)
        {
            DbParameter parameter = CreateParameter(name, value);
            // The type is set after the value so that it overrides whatever type the provider
            // inferred from the value.
            parameter.DbType = type;
            return parameter;
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, new List<DbParameter>());
        }

        public DataTable GetDataTable(string sql, List<DbParameter> parameters)
        {
            DataTable table = new DataTable();
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, CommandType.Text, parameters))
            using (DbDataAdapter adapter = factory.CreateDataAdapter())
            {
                adapter.SelectCommand = command;
                // The connection is already open, so Fill leaves it open and the using blocks
                // dispose it.
                adapter.Fill(table);
            }
            return table;
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, new List<DbParameter>());
        }

        public object ExecuteScalar(string sql, List<DbParameter> parameters)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, CommandType.Text, parameters))
            {
                // Gives the first column of the first row, null when there are no rows and
                // DBNull.Value when that cell is NULL.
                return command.ExecuteScalar();
            }
        }

        public int ExecuteNonQuery(string sql, List<DbParameter> parameters)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, CommandType.Text, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a text command. Closing the reader closes its connection.
        /// </summary>
        public DbDataReader ExecuteReader(string sql, DbParameter[] parameters)
        {
            return ExecuteReader(sql, CommandType.Text, parameters);
        }

        /// <summary>
        /// Runs a stored procedure. Closing the reader closes its connection.
        /// </summary>
        public DbDataReader ExecuteProcdure(string procedureName, DbParameter[] parameters)
        {
            // The caller owns the returned reader and must dispose it to release the connection.
            return ExecuteReader(procedureName, CommandType.StoredProcedure, parameters);
        }

        /// <summary>
        /// The input parameters of a stored procedure, as the provider's command builder derives them.
        /// </summary>
        public DbParameter[] DiscoverSpParameters(string procedureName)
        {
            List<DbParameter> result = new List<DbParameter>();
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, procedureName, CommandType.StoredProcedure, new DbParameter[0]))
            using (DbCommandBuilder builder = factory.CreateCommandBuilder())
            {
                // Looked up by name on the concrete builder type, for example SqlCommandBuilder.
                // If that type has no public static DeriveParameters, deriveParameters is null and
                // Invoke fails. Errors raised inside DeriveParameters arrive wrapped in a
                // TargetInvocationException.
                MethodInfo deriveParameters = builder.GetType().GetMethod("DeriveParameters", BindingFlags.Public | BindingFlags.Static);
                deriveParameters.Invoke(null, new object[] { command });
                foreach (DbParameter parameter in command.Parameters)
                {
                    // Return-value and output-only parameters are dropped. For example, a
                    // procedure with an input @id plus the return value yields just @id.
                    if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                    {
                        result.Add(parameter);
                    }
                }
                // Detaches the derived parameters from this command so they can be added to
                // another command later; providers such as SqlClient refuse a parameter that still
                // belongs to a collection.
                command.Parameters.Clear();
            }
            return result.ToArray();
        }

        private DbDataReader ExecuteReader(string commandText, CommandType commandType, DbParameter[] parameters)
        {
            // Not in a using block because the returned reader takes over the connection.
            DbConnection connection = OpenConnection();
            try
            {
                DbCommand command = CreateCommand(connection, commandText, commandType, parameters);
                // CloseConnection makes disposing the reader also close the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // Reached when the command cannot be built or run; no reader then owns the
                // connection, so it is closed here before rethrowing.
                connection.Close();
                throw;
            }
        }

        private DbConnection OpenConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = dataSource.ConnectionString;
            connection.Open();
            return connection;
        }

        private DbCommand CreateCommand(DbConnection connection, string commandText, CommandType commandType, IEnumerable<DbParameter> parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            command.CommandTimeout = commandTimeout;
            foreach (DbParameter parameter in parameters)
            {
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}

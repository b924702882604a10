using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;

namespace Crawler
{
	/// <summary>
	/// Named arguments of a stored procedure call.
	/// </summary>
	class ParameterCollection : Dictionary<string, object>
	{
		public static readonly ParameterCollection Empty = new ParameterCollection();
	}

	/// <summary>
	/// Calls the client's stored procedures, PostgreSQL functions of the same names, with named
	/// arguments. Each call has a connection of its own; a reader keeps its connection until
	/// TerminateReader, so the providers can write while they read.
	/// </summary>
	class ClientDataProvider : GenericProvider
	{
		private string connectionString;

		public override string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value; }
		}

		private NpgsqlCommand CreateCommand(string procedure, ParameterCollection parameters)
		{
			NpgsqlConnection connection = new NpgsqlConnection(connectionString);
			connection.Open();
			NpgsqlCommand command = new NpgsqlCommand();
			command.Connection = connection;
			StringBuilder call = new StringBuilder();
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				call.AppendFormat("{0}{1} := @{1}", call.Length > 0 ? ", " : "", parameter.Key);
				command.Parameters.AddWithValue(parameter.Key, parameter.Value);
			}
			command.CommandText = string.Format("SELECT * FROM {0}({1})", procedure, call);
			return command;
		}

		public IDataReader ExecuteReader(string procedure, ParameterCollection parameters)
		{
			return CreateCommand(procedure, parameters).ExecuteReader(CommandBehavior.CloseConnection);
		}

		/// <summary>
		/// Closes the reader and with it the reader's connection.
		/// </summary>
		public void TerminateReader(IDataReader reader)
		{
			reader.Close();
		}

		public void ExecuteNonQuery(string procedure, ParameterCollection parameters)
		{
			NpgsqlCommand command = CreateCommand(procedure, parameters);
			using (command.Connection)
			{
				command.ExecuteNonQuery();
			}
		}

		public T ExecuteScalar<T>(string procedure, ParameterCollection parameters)
		{
			NpgsqlCommand command = CreateCommand(procedure, parameters);
			using (command.Connection)
			{
				return (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
			}
		}

		public override void Dispose()
		{
		}
	}
}

// Stand-in for System.Data.SqlClient: SQL Server cannot run here. These types offer the members
// MarshallDatabase calls and hand them on to PostgreSQL through Npgsql; a stored procedure call
// becomes a call of the PostgreSQL function of that name, with @name parameters as named arguments.
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
	internal sealed class SqlConnection : IDisposable
	{
		private NpgsqlConnection connection;

		public SqlConnection(string connectionString)
		{
			connection = new NpgsqlConnection(connectionString);
		}

		internal NpgsqlConnection Connection { get { return connection; } }

		public void Open()
		{
			connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}

		public void Dispose()
		{
			connection.Dispose();
		}
	}

	internal sealed class SqlParameter
	{
		private NpgsqlParameter parameter;
		private int size;

		internal SqlParameter(NpgsqlParameter parameter, int size)
		{
			this.parameter = parameter;
			this.size = size;
		}

		/// <summary>
		/// As with SQL Server, text longer than the parameter's size is cut to fit.
		/// </summary>
		public object Value
		{
			set
			{
				string text = value as string;
				parameter.Value = text != null && size > 0 && text.Length > size ? text.Substring(0, size) : value;
			}
		}
	}

	internal sealed class SqlParameterCollection
	{
		private NpgsqlParameterCollection parameters;

		internal SqlParameterCollection(NpgsqlParameterCollection parameters)
		{
			this.parameters = parameters;
		}

		public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
		{
			return Add(parameterName, sqlDbType, 0);
		}

		public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size)
		{
			NpgsqlParameter parameter = new NpgsqlParameter(parameterName.TrimStart('@'),
				sqlDbType == SqlDbType.UniqueIdentifier ? NpgsqlDbType.Uuid : NpgsqlDbType.Text);
			parameters.Add(parameter);
			return new SqlParameter(parameter, size);
		}

		internal IEnumerable<NpgsqlParameter> All
		{
			get { foreach (NpgsqlParameter parameter in parameters) yield return parameter; }
		}
	}

	internal sealed class SqlCommand : IDisposable
	{
		private string commandText;
		private NpgsqlCommand command = new NpgsqlCommand();
		private SqlParameterCollection parameters;

		public SqlCommand(string cmdText, SqlConnection connection)
		{
			commandText = cmdText;
			command.Connection = connection.Connection;
			parameters = new SqlParameterCollection(command.Parameters);
		}

		public CommandType CommandType { get; set; }

		public SqlParameterCollection Parameters { get { return parameters; } }

		private NpgsqlCommand Prepare()
		{
			if (CommandType == CommandType.StoredProcedure)
			{
				List<string> arguments = new List<string>();
				foreach (NpgsqlParameter parameter in parameters.All)
					arguments.Add(string.Format("{0} := @{0}", parameter.ParameterName));
				command.CommandText = string.Format("SELECT * FROM {0}({1})", commandText, string.Join(", ", arguments));
			}
			else
			{
				command.CommandText = commandText;
			}
			return command;
		}

		public SqlDataReader ExecuteReader()
		{
			return new SqlDataReader(Prepare().ExecuteReader());
		}

		public int ExecuteNonQuery()
		{
			return Prepare().ExecuteNonQuery();
		}

		/// <summary>
		/// The first column of the first row, or null when there is no row.
		/// </summary>
		public object ExecuteScalar()
		{
			return Prepare().ExecuteScalar();
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	internal sealed class SqlDataReader : IDisposable
	{
		private NpgsqlDataReader reader;

		internal SqlDataReader(NpgsqlDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public object this[int i]
		{
			get { return reader[i]; }
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}

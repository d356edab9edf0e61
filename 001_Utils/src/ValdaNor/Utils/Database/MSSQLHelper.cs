/*
 * Wraps the static SqlHelper calls of Microsoft.ApplicationBlocks.Data around one connection
 * string read from web.config when the object is built. The shorter overloads fill in
 * CommandType.Text and a null parameter array, then forward to the full overload of the same
 * operation. The full overload passes the connection string, command type, SQL text and parameters
 * straight through, and ExecuteScalar also checks the type of the result.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Web.Configuration;

namespace ValdaNor.Utils.Database {
	public class MSSQLHelper {
		private string connectionString;

		public MSSQLHelper( string appKey ) {
			// Read once per instance. A name missing from connectionStrings gives a null entry, so
			// construction fails with a NullReferenceException rather than at the first query.
			connectionString = WebConfigurationManager.ConnectionStrings[appKey].ConnectionString;
		}

		public MSSQLHelper() : this( "DMConnectionString" ) {
		}

		public T ExecuteScalar<T>( string sqlText, CommandType cmdType ) { 
			return ExecuteScalar<T>( sqlText, cmdType, null );
		}
		public T ExecuteScalar<T>( string sqlText, params SqlParameter[] sqlParameters) {
			return ExecuteScalar<T>( sqlText, CommandType.Text, sqlParameters );
		}

		public T ExecuteScalar<T>( string sqlText, CommandType cmdType, params SqlParameter[] sqlParameters ) {
			object result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar( connectionString, cmdType, sqlText, sqlParameters);
			// This is an exact type test, not a conversion. COUNT(*) comes back as a boxed Int32,
			// so ExecuteScalar<long> throws "Can't convert from System.Int32", and a null result
			// throws for every T. ExecuteScalar<int?> accepts a boxed int.
			if (result is T)
				return (T)result;
			else
				throw new InvalidCastException( string.Format( "Can't convert from {0}", result == null ? "null" : result.GetType().FullName ));
		}

		public int ExecuteNonQuery( string sqlText ) {
			return ExecuteNonQuery( sqlText, CommandType.Text, null );
		}

		public int ExecuteNonQuery( string sqlText, CommandType cmdType ) {
			return ExecuteNonQuery( sqlText, cmdType, null );
		}

		public int ExecuteNonQuery( string sqlText, CommandType cmdType, params SqlParameter[] parameters ) {
			return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery( connectionString, cmdType, sqlText, parameters );
		}

		public SqlDataReader ExecuteReader( string sqlText ) {
			return ExecuteReader( sqlText, CommandType.Text );
		}

		public SqlDataReader ExecuteReader( string sqlText, params SqlParameter[] parameters ) {
			return ExecuteReader( sqlText, CommandType.Text, parameters);
		}

		public SqlDataReader ExecuteReader( string sqlText, CommandType cmdType ) {
			return ExecuteReader( sqlText, cmdType, null );
		}

		public SqlDataReader ExecuteReader( string sqlText, CommandType cmdType, params SqlParameter[]  parameters ) {
			return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader( connectionString,cmdType, sqlText, parameters);
		}

		public DataSet ExecuteDataset( string sqlText ) {
			return ExecuteDataset( sqlText, CommandType.Text, null );
		}

		public DataSet ExecuteDataset( string sqlText, params SqlParameter[] parameters ) {
			return ExecuteDataset( sqlText, CommandType.Text, parameters);
		}

		public DataSet ExecuteDataset( string sqlText, CommandType cmdType, params SqlParameter[] parameters) {
			return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset( connectionString, cmdType, sqlText, parameters );
		}
	}
}

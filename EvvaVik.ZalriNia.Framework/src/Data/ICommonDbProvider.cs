/*
 * Factory contract whose Initialize receives its configuration element. CreateConnectionSetting
 * turns a System.Configuration connection string entry into the ConnectionSetting that
 * CreateConnection, StartDependency and StopDependency consume. The remaining Create methods build
 * transactions, adapters, commands, parameters, readers and dependencies, several of them from an
 * existing command or connection.
 */
using System.Data;
using System.Configuration;

using EvvaVik.ZalriNia.Framework.Data.Configuration;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ICommonDbProvider {
		ICommonDbUtility Utility {
			get;
		}

		void Initialize(CommonDbProviderElement commonDbProviderElement);

		ConnectionSetting CreateConnectionSetting(ConnectionStringSettings settings);
		ICommonDbConnection CreateConnection(ConnectionSetting setting, SqlTemplate sqlTemplate);
		ICommonDbTransaction CreateTransaction(ICommonDbConnection connection, IsolationLevel il);
		ICommonDbDataAdapter CreateDataAdapter();
		ICommonDbCommand CreateCommand();
		ICommonDbParameterCollection CreateParameterCollection(ICommonDbCommand command);
		ICommonDbParameter CreateParameter();
		ICommonDbDataReader CreateDataReader(ICommonDbCommand command, CommandBehavior behavior);

		bool StartDependency(ConnectionSetting setting, string queue);
		bool StopDependency(ConnectionSetting setting, string queue);

		ICommonDbDependency CreateDependency(ICommonDbCommand command, string options, int timeout);
	}
}

/*
 * OnChange delivers DbNotificationEventArgs; AddCommandDependency attaches an ICommonDbCommand,
 * while Id and HasChanges expose the dependency's state.
 */
namespace EvvaVik.ZalriNia.Framework.Data {
	public delegate void OnChangeEventHandler(object sender, DbNotificationEventArgs e);

	public interface ICommonDbDependency {
		event OnChangeEventHandler OnChange;

		string Id {
			get;
		}

		bool HasChanges {
			get;
		}

		void AddCommandDependency(ICommonDbCommand command);
	}
}

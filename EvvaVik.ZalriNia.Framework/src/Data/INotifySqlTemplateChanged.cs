/*
 * IncludeResolver maps a path to a SqlTemplate; the interface raises SqlTemplateChanged.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data {
	public delegate SqlTemplate IncludeResolver(string path);

	public interface INotifySqlTemplateChanged {
		event EventHandler<NotifySqlTemplateChangedEventArgs> SqlTemplateChanged;
	}
}

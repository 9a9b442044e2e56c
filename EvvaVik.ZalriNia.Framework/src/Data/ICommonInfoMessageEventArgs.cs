/*
 * The handler's e is this interface, not an EventArgs subclass; an EventArgs instance is reached
 * through NativeInfoMessageEventArgs, alongside number, message and source.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Data {
	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification = "OK, EventArgs is `e'.")]
	public delegate void InfoMessageEventHandler(object sender, ICommonInfoMessageEventArgs e);

	public interface ICommonInfoMessageEventArgs {
		EventArgs NativeInfoMessageEventArgs {
			get;
		}

		int Number {
			get;
		}

		string Message {
			get;
		}

		string Source {
			get;
		}
	}
}

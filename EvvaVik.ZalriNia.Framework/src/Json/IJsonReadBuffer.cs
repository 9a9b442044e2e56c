/*
 * Internal char buffer with indexed reads, int-valued appends and block marking.
 */
namespace EvvaVik.ZalriNia.Framework.Json {
	internal interface IJsonReadBuffer {
		int Length {
			get;
		}

		char this[int index] {
			get;
		}

		void AppendSpace(int value);
		void Append(int value);
		void MarkBlock();
		string GetLastBlock();
	}
}

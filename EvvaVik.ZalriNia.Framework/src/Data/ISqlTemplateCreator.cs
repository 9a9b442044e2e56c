/*
 * A creator keyed by Scheme and initialized from its configuration element returns SqlTemplate
 * instances by path; NormalizePath can rewrite the caller's path through ref and returns a bool.
 */
using System.Diagnostics.CodeAnalysis;

using EvvaVik.ZalriNia.Framework.Data.Configuration;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ISqlTemplateCreator {
		string Scheme {
			get;
		}

		void Initialize(SqlTemplateCreatorElement creatorElement);

		SqlTemplate GetInstance(string path, bool throwOnError, bool useManager);

		[SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
		bool NormalizePath(ref string path);
	}
}

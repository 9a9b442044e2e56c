/*
 * A type validates itself through one parameterless void method.
 */
namespace EvvaVik.ZalriNia.Framework.Validator {
	public interface IValidatable {
		void Validate();
	}
}

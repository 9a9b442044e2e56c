/*
 * Template state; a zero-initialized field reads NotLoaded until it is assigned.
 */
namespace EvvaVik.ZalriNia.Framework.Data {
	public enum SqlTemplateState {
		NotLoaded,
		Loaded,
		Disposed
	}
}

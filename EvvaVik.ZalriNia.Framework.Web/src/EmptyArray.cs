namespace EvvaVik.ZalriNia.Framework.Web
{
    /// <summary>
    /// Holds one shared empty array per element type, for calls that need an array but no
    /// elements, such as invoking a method without arguments.
    /// </summary>
    internal static class EmptyArray<T>
    {
        internal static readonly T[] Instance = new T[0];
    }
}

namespace EvvaVik.ZalriNia.Framework.Tests.Data.Constants
{
    /// <summary>
    /// Constants that SqlTemplateTest reads through the constants: scheme.
    /// </summary>
    public static class Lit
    {
        public const string Name = "O'Brien";
        public const char Separator = ',';
        public const bool Yes = true;
        public const int Max = 3;
    }
}

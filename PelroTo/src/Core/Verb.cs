namespace PelroTo.Core
{
    /// <summary>
    /// Verbs for the [Cmdlet] attributes.
    /// </summary>
    public static class Verb
    {
        public const string Remove = "Remove";
        public const string Start = "Start";
    }
}

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    /// <summary>
    /// Language in which parameter values are sent or received
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// Numbering starts at 1, so a default value of 0 is not a valid language.
        /// </summary>
        English = 1,
        German = 2
    }
}

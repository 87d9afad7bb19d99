namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// This is the base of every result type passed to a FacebookDelegate callback.
    /// </summary>
    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        /// <summary>
        /// Whether the result was a cancellation regardless of having data or an error.
        /// </summary>
        bool Cancelled { get; }
    }
}

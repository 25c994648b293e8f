namespace Teldera.Utility {

    /// <summary>
    ///     Represents the method that returns whether certain code is executable or not.
    /// </summary>
    /// <returns>True if the code is executable, false otherwise.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "Microsoft.Design",
        "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public delegate bool Executability();
}

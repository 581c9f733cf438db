namespace Dial.Data.OleDatabases;

using System;
using System.Collections.Generic;

/// <summary>
/// The parameters of one command, looked up by their placeholder name without regard to case.
/// </summary>
public class OleDatabaseCommandParameterCollection<T> : List<T>
    where T : OleDatabaseCommandParameter
{
    /// <summary>
    /// The first parameter named like the placeholder, or null.
    /// </summary>
    internal T Find(string placeholderName)
        => this.Find(parameter => string.Equals(parameter.PlaceholderName, placeholderName, StringComparison.OrdinalIgnoreCase));
}

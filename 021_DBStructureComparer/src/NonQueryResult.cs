namespace DBStructureComparer;

/// <summary>
/// The outcome of one statement that creates or changes a table, field, relation or query.
/// </summary>
public enum NonQueryResult
{
    NoAction,
    Success,
    Fail,
    Changed
}

using System;

namespace DBStructureComparer;

/// <summary>
/// The outcome of a comparison as flags. Every error flag is 524288 or more, so a combined value
/// at or above 524288 means the comparison failed.
/// </summary>
[Flags]
public enum CompareResult
{
    Identical = 1,
    Success = 2,
    DifferentTables = 4,
    DifferentFields = 8,
    DifferentRelations = 16,
    DifferentQueries = 32,
    CreatedTables = 64,
    CreatedFields = 128,
    CreatedRelations = 256,
    CreatedQueries = 512,
    NoActionDuringTableCreation = 1024,
    NoActionDuringFieldCreation = 2048,
    NoActionDuringRelationCreation = 4096,
    NoActionDuringQueryCreation = 8192,

    /// <summary>
    /// The comparison ran to its end without an error.
    /// </summary>
    Fixed = Success,

    Fail = 524288,
    ErrorDuringConnection = 1048576,
    ErrorDuringTableCompare = 2097152,
    ErrorDuringFieldCompare = 4194304,
    ErrorDuringRelationCompare = 8388608,
    ErrorDuringQueryCompare = 16777216,
    ErrorDuringTableCreation = 33554432,
    ErrorDuringFieldCreation = 67108864,
    ErrorDuringRelationCreation = 134217728,
    ErrorDuringQueryCreation = 268435456
}

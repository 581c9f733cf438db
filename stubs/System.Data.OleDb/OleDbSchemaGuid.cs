// Stands in for System.Data.OleDb.OleDbSchemaGuid of the Jet/ACE OLE DB provider (Windows only):
// the schema rowsets the program asks for, with the OLE DB GUIDs (Mono's fields are all empty).
namespace System.Data.OleDb;

public static class OleDbSchemaGuid
{
    public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");

    public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");

    public static readonly Guid Primary_Keys = new Guid("c8b522c5-5cf3-11ce-ade5-00aa0044773d");

    public static readonly Guid Procedures = new Guid("c8b52224-5cf3-11ce-ade5-00aa0044773d");

    public static readonly Guid Foreign_Keys = new Guid("c8b522c4-5cf3-11ce-ade5-00aa0044773d");
}

// StructureRepository.SubNodesAndLinks.cs imports this namespace of the wrapper but uses none of its types, so it
// is declared here without any.
namespace Dial.Data.OleDatabases.OleDbPreservingList.NameBasedReplacing
{
}

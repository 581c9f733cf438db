namespace StructureRepositories
{
    /// <summary>
    /// The attribute repository as DBA.GetAttributeRepository hands it out.
    /// </summary>
    public interface IAttributeRepository
    {
    }
}

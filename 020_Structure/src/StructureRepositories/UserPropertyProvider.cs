using Structure;

namespace StructureRepositories
{
    /// <summary>
    /// Writes the user-defined properties of a luminaire onto an article loaded through DBA, when
    /// ULDEngine.WriteUserDefinedProperties asks for them.
    /// </summary>
    public partial class UserPropertyProvider
    {
        private readonly DBA _dba;

        public UserPropertyProvider(DBA dba)
        {
            _dba = dba;
        }
    }
}

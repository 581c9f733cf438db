// Stand-in for the design program's IPC (Dial.Communication.Net.Interfaces): the kinds of value a
// message part holds.
namespace Dial.Communication.Net.Interfaces
{
    public enum DataType
    {
        String,
        Boolean,
        Integer,
        Binary
    }
}

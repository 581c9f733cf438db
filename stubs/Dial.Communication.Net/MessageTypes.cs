// Stand-in for the design program's IPC (Dial.Communication.Net): the message types 007 sends.
namespace Dial.Communication.Net
{
    public enum MessageTypes
    {
        ManufValidRequest,
        ManufFeaturesRequest,
        ULDData
    }
}

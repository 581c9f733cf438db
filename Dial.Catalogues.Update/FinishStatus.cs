/*
 * Outcome of a finished run: it either succeeded or failed.
 */
namespace Dial.Catalogues.Update
{
    public enum FinishStatus
    {
        Succeeded,
        Failed
    }
}

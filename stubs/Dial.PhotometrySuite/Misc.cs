// Stand-in for the parts of the Dial.PhotometrySuite library that its callers name but whose
// members they do not call: the LiTG calculator, the error base class, and the ULD file types.
using System;

namespace Dial.PhotometrySuite.Analytics
{
    public static class Module
    {
        public static Public.ILiTGMethod CreateLiTGCalculator() => new LiTGMethod();

        private sealed class LiTGMethod : Public.ILiTGMethod
        {
        }
    }
}

namespace Dial.PhotometrySuite.Analytics.Public
{
    /// <summary>The LiTG calculation method; its callers here only create it.</summary>
    public interface ILiTGMethod
    {
    }
}

namespace Dial.PhotometrySuite.ErrorHandling.Public
{
    /// <summary>Base of the library's exceptions.</summary>
    public class PhotometrySuiteException : Exception
    {
        public PhotometrySuiteException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

namespace Dial.PhotometrySuite.ULD
{
    public enum ULDFileType
    {
        Uld,
        Sld,
    }
}

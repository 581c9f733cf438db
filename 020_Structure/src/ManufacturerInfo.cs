using System;

namespace Structure
{
    /// <summary>
    /// The manufacturer's node: its texts and files (e.g. the logo).
    /// </summary>
    [Serializable]
    public class ManufacturerInfo : BasicFilesObject
    {
    }
}

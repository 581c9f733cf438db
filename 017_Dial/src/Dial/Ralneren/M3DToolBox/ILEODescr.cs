namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// A light-emitting object of a model. Vectors are object[] of three doubles (X, Y, Z).
    /// </summary>
    public interface ILEODescr
    {
        object Parent { get; }

        object Position { get; set; }

        object Rotation { get; set; }

        object Size { get; set; }

        int Shape2D { get; set; }

        string Name { get; set; }

        bool UseRotation { get; set; }

        bool HasRotation { get; }
    }
}

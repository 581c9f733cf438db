// Stand-in for the Dial.PhotometrySuite library's public photometry data model (Core.Public): the
// parsed or created photometry (header, luminaire sizes, lamp sets, light distribution) as its
// callers read and change it.
using System.Collections.Generic;
using Dial.PhotometrySuite.Core.Interface;

namespace Dial.PhotometrySuite.Core.Public
{
    /// <summary>How the light output ratio of a file is handed back; kept with the data.</summary>
    public enum LorReturnMode
    {
        LumMode,
        ReturnPartialLor,
        LorAlways,
    }

    /// <summary>The symmetry of a light distribution, numbered as the EULUMDAT symmetry indicator.</summary>
    public enum SymmetryType
    {
        None = 0,
        VerticalAxis = 1,
        C0C180Plane = 2,
        C90C270Plane = 3,
        C0C180AndC90C270Planes = 4,
    }

    /// <summary>Luminaire body form: a width of zero in an LDT file means a circular luminaire.</summary>
    public enum LdtGeometry
    {
        Cuboid,
        CylindricalSymCAxis,
    }

    public interface IPhotometryData
    {
        /// <summary>The header, sizes, lamp sets and light-emitting objects, to read and change.</summary>
        IPhotometryDataChangeModel ChangeModel { get; }

        /// <summary>The light distribution of the first light-emitting object.</summary>
        ILightDistribution ChangeLightDistribution { get; }

        bool IsAbsolutePhotometry { get; }

        ICalculations Calculations { get; }
    }

    public interface IPhotometryDataChangeModel
    {
        string Manufacturer { get; set; }
        string ProductName { get; set; }
        string ProductNumber { get; set; }

        /// <summary>Luminaire length (diameter when cylindrical), width and height in mm.</summary>
        double Length { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        LdtGeometry Geometry { get; set; }

        /// <summary>Direct ratios for the room indices 0.6 to 5 (ten values).</summary>
        double[] DirectRatios { get; set; }

        IPhotometryMetadata Metadata { get; }
        IList<ILightEmittingObject> Leos { get; }
        IList<IEquipmentMutable> Equipments { get; set; }
    }

    public interface IPhotometryMetadata
    {
        string ReportNumber { get; set; }
        string Filename { get; set; }

        /// <summary>Tilt of the luminaire during measurement, in degrees.</summary>
        double Tilt { get; set; }

        /// <summary>Date and operator (the EULUMDAT date/user line).</summary>
        string DateUser { get; set; }
    }

    /// <summary>One lamp set: count, type, total flux (lm), colour, colour rendering, wattage (W).</summary>
    public interface IEquipmentMutable
    {
        int NumberOfLamps { get; set; }
        string LampType { get; set; }
        double TotalFlux { get; set; }
        string Color { get; set; }
        string ColorIndex { get; set; }
        double Wattage { get; set; }
    }
}

/*
 * A serializable data holder for one lamp's values, with no logic of its own. Objects are built
 * either empty through the parameterless constructor or as a copy of another through the copy
 * constructor, which copies every property one by one.
 */
using System;

namespace Structure
{
    /// <summary>
    /// One row of the LampData table: the electrical and photometric data of a lamp.
    /// </summary>
    [Serializable]
    public class LampDataObj
    {
        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless one, so this one must
        /// stay for plain construction. It leaves every property at its default and ID at -1.
        /// </summary>
        public LampDataObj()
        {
        }

        /// <summary>
        /// A copy with the same values.
        /// </summary>
        public LampDataObj(LampDataObj other)
        {
            // Every property is a value type or a string, and strings are immutable, so the copy
            // shares nothing that a change to one object could alter in the other. A property
            // added to the class must also be added here, or copies will carry its default value.
            // A null argument throws NullReferenceException at this first access.
            ID = other.ID;
            Power = other.Power;
            Flux = other.Flux;
            ColorIndex = other.ColorIndex;
            CorrectionFactor = other.CorrectionFactor;
            LifeTime = other.LifeTime;
            CIELampType = other.CIELampType;
            EmergencyBallastLumenFactor = other.EmergencyBallastLumenFactor;
            Manufacturer = other.Manufacturer;
            ILCOS = other.ILCOS;
            Voltage = other.Voltage;
            SocketType = other.SocketType;
            ControlGearType = other.ControlGearType;
            IsAbsolutePhotometry = other.IsAbsolutePhotometry;
            Efficacy = other.Efficacy;
            IntegratedBallast = other.IntegratedBallast;
            Zvei = other.Zvei;
            UtilityFrequency = other.UtilityFrequency;
            RequiredBallast = other.RequiredBallast;
            BeamAngle = other.BeamAngle;
            ColorTemperature = other.ColorTemperature;
            IsHidden = other.IsHidden;
            Shape = other.Shape;
            Length = other.Length;
            Width = other.Width;
            Height = other.Height;
            EnergyLabel = other.EnergyLabel;
            CurrentType = other.CurrentType;
            MaintenanceType = other.MaintenanceType;
        }

        /// <summary>
        /// Starts at -1 unless set. The copy constructor takes the other object's ID, so a copy
        /// keeps the same ID as its source.
        /// </summary>
        public int ID { get; set; } = -1;

        /// <summary>
        /// The lamp's load in watts (column Load).
        /// </summary>
        public double Power { get; set; }

        public double Flux { get; set; }

        public int ColorIndex { get; set; }

        public double CorrectionFactor { get; set; }

        public int LifeTime { get; set; }

        public int CIELampType { get; set; }

        public double EmergencyBallastLumenFactor { get; set; }

        public string Manufacturer { get; set; }

        public string ILCOS { get; set; }

        public double Voltage { get; set; }

        /// <summary>
        /// The socket (column Socket).
        /// </summary>
        public string SocketType { get; set; }

        public string ControlGearType { get; set; }

        public bool IsAbsolutePhotometry { get; set; }

        public double Efficacy { get; set; }

        public int IntegratedBallast { get; set; }

        public string Zvei { get; set; }

        public string UtilityFrequency { get; set; }

        public int RequiredBallast { get; set; }

        public double BeamAngle { get; set; }

        public string ColorTemperature { get; set; }

        public bool IsHidden { get; set; }

        public int Shape { get; set; }

        public double Length { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public string EnergyLabel { get; set; }

        public int CurrentType { get; set; }

        public int MaintenanceType { get; set; }
    }
}

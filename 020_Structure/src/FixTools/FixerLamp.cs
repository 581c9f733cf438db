/*
 * Holds a lamp's descriptive values together with the LampGeometry they came from, and gives the
 * type value equality over those values. Two lamps are equal when Name, Number, LampType,
 * SpectrumId, LightColor, ColorTemperature, Cri, Power and Flux all match; Source takes no part in
 * equality or hashing. The hash code combines the same nine values, so equal lamps always produce
 * equal hash codes.
 */
using System;
using System.Collections.Immutable;

namespace Structure.FixTools {
    public class FixerLamp {
        public LampGeometry Source { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public int LampType { get; set; }

        public int SpectrumId { get; set; }

        public string LightColor { get; set; }

        public string ColorTemperature { get; set; }

        public int Cri { get; set; }

        public double Power { get; set; }

        public double Flux { get; set; }

        /// <summary>
        /// Assumes other is not null; the public Equals checks that first.
        /// </summary>
        protected bool Equals(FixerLamp other) {
            return string.Equals(Name, other.Name) && string.Equals(Number, other.Number) && LampType == other.LampType &&
                   SpectrumId == other.SpectrumId && string.Equals(LightColor, other.LightColor) && string.Equals(ColorTemperature, other.ColorTemperature) &&
                   Cri == other.Cri && Power.Equals(other.Power) && Flux.Equals(other.Flux);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires exactly the same runtime type, so an instance of a subclass never equals a
            // plain FixerLamp with the same values.
            return obj.GetType() == this.GetType() && Equals((FixerLamp)obj);
        }

        public static bool operator ==(FixerLamp left, FixerLamp right) {
            // The static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(FixerLamp left, FixerLamp right) {
            return !Equals(left, right);
        }

        public override int GetHashCode() {
            // unchecked lets the multiplication by 397 wrap on overflow instead of throwing, and
            // null strings contribute 0. Because every property is settable, a lamp must keep its
            // compared values unchanged while it sits in a hash-based collection.
            unchecked {
                int hashCode = Name != null ? Name.GetHashCode() : 0;
                hashCode = (hashCode*397) ^ (Number != null ? Number.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ LampType;
                hashCode = (hashCode*397) ^ SpectrumId;
                hashCode = (hashCode*397) ^ (LightColor != null ? LightColor.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (ColorTemperature != null ? ColorTemperature.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Cri;
                hashCode = (hashCode*397) ^ Power.GetHashCode();
                hashCode = (hashCode*397) ^ Flux.GetHashCode();
                return hashCode;
            }
        }
    }
}

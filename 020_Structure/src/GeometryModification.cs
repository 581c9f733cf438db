/*
 * A serializable value holder derived from BasicObject, with an integer axis, angle limits, a
 * step, default and basic angles, and displacement limits together with a current displacement.
 * Geometry and GeometryCombi each hold up to three of these as ModX, ModY and ModZ. Each setter
 * stores its value as given, so nothing here keeps MinAngle below MaxAngle, Step positive or
 * Displacement inside its limits; callers must keep any such rule themselves.
 */
using System;
using System.Xml.Serialization;

namespace Structure
{
    /// <summary>
    /// Class for storing geometry modification data.
    /// </summary>
    [Serializable]
    public class GeometryModification : BasicObject
    {
        public int Axis
        {
            get { return m_Axis; }
            set { m_Axis = value; }
        }

        public double MinAngle
        {
            get { return m_MinAngle; }
            set { m_MinAngle = value; }
        }
        public double MaxAngle
        {
            get { return m_MaxAngle; }
            set { m_MaxAngle = value; }
        }
        public double Step
        {
            get { return m_Step; }
            set { m_Step = value; }
        }
        public double DefaultAngle
        {
            get { return m_DefaultAngle; }
            set { m_DefaultAngle = value; }
        }
        public double BasicAngle
        {
            get { return m_BasicAngle; }
            set { m_BasicAngle = value; }
        }

        public double MinDisplacement
        {
            get { return m_MinDisplacement; }
            set { m_MinDisplacement = value; }
        }
        public double MaxDisplacement
        {
            get { return m_MaxDisplacement; }
            set { m_MaxDisplacement = value; }
        }
        public double Displacement
        {
            get { return m_Displacement; }
            set { m_Displacement = value; }
        }

        /// <summary>
        /// All fields start at 0 until set.
        /// </summary>
        private double m_MinAngle;
        private double m_MaxAngle;
        private double m_Step;
        private double m_DefaultAngle;
        private double m_BasicAngle;

        private double m_MinDisplacement;
        private double m_MaxDisplacement;
        private double m_Displacement;

        private int m_Axis;
    }
}

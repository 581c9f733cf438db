using System;

namespace Structure
{
    /// <summary>
    /// One row of the LampMF table: a lamp's lumen maintenance and survival after a burning time.
    /// </summary>
    [Serializable]
    public class LampMF
    {
        public int ID { get; set; } = -1;

        public double BurningTime { get; set; }

        public double LumenMaintenanceFactor { get; set; }

        public double SurvivalFactor { get; set; }
    }
}

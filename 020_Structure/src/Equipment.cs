/*
 * Equipment node, a Geometry subtype, whose lamp count, loads, correction factors, position and
 * standard lamp ID are stored as dial-defined info values with fallbacks, and whose photometry
 * file is kept inside the inherited Files list. Instances sort by SortNo, then ID, and the one
 * with SortNo 0 counts as the default. Check, ToString and CreateHash all build on NoLamps and
 * TotalLoad.
 */
using System;
using Dial.Security.Cryptography;
using StructureEnums;

namespace Structure
{
    [Serializable]
    public class Equipment : Geometry, IComparable<Equipment>
    {
        /// <summary>
        /// Orders by SortNo, breaking ties by ID: SortNo 0/ID 5 against SortNo 0/ID 3 compares the
        /// IDs and returns a positive value, so ID 3 comes first.
        /// </summary>
        public int CompareTo(Equipment other)
        {
            int result = SortNo.CompareTo(other.SortNo);
            if (result == 0)
            {
                return ID.CompareTo(other.ID);
            }
            return result;
        }

        /// <summary>
        /// Replaces the first non-null file whose NodeSubType is Photometry, even with null, which
        /// leaves a null slot. With no such file a non-null value is appended without changing its
        /// NodeSubType, so the PhotometryFile getter finds it only if it already carries the
        /// photometry subtype.
        /// </summary>
        private void SetPhotometryFile(File photometryFile)
        {
            bool setFile = false;

            for (int i = 0; i < Files.Count; i++)
            {
                File file = Files[i];
                if (file != null)
                {
                    if (file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Photometry)
                    {
                        Files[i] = photometryFile;
                        setFile = true;
                        break;
                    }
                }
            }

            if (!setFile && photometryFile != null)
            {
                Files.Add(photometryFile);
            }
        }

        private void SetLampCanOverridePhotometry(bool lampCanOverridePhotometry)
        {
            // Stored as 1 for true and 0 for false; the getter treats only 1 as true.
            int tmpValue = 0;
            if (lampCanOverridePhotometry)
            {
                tmpValue = 1;
            }

            SetDialDefinedInfoValue(InfoTypes.LampCanOverridePhotometry, tmpValue);
        }

        private void SetFluxCorrectionFactor(double correctionFactor)
        {
            SetDialDefinedInfoValue(InfoTypes.FluxCorrectionFactor, correctionFactor);
        }

        private void SetChargingPower(double chargingPower)
        {
            SetDialDefinedInfoValue(InfoTypes.ChargingPower, chargingPower);
        }

        private void SetStandbyPower(double standbyPower)
        {
            SetDialDefinedInfoValue(InfoTypes.StandbyPower, standbyPower);
        }

        private void SetTotalLoad(double totalLoad)
        {
            SetDialDefinedInfoValue(InfoTypes.TotalLoad, totalLoad);
        }

        public override string ToString()
        {
            // The EBLF suffix appears only when the factor differs from 1 by more than 0.00001: 2
            // lamps, 58 W and factor 0.5 give "2x Lamp (58W) (EBLF: 0.500)".
            if (Math.Abs(EmergencyBallastLumenFactor - 1) > 0.00001)
            {
                return NoLamps + "x Lamp (" + TotalLoad + "W) (EBLF: " + EmergencyBallastLumenFactor.ToString("0.000") + ")";
            }
            else
            {
                return NoLamps + "x Lamp (" + TotalLoad + "W)";
            }
        }

        public bool IsDefault
        {
            get
            {
                // Matches CompareTo, which puts SortNo 0 ahead of any higher SortNo.
                return SortNo == 0;
            }
        }

        public double FluxCorrectionFactor
        {
            get
            {
                // Both factors fall back to 1.0 when unset, while the power values fall back to
                // 0.0.
                return GetDialDefinedInfoValue(InfoTypes.FluxCorrectionFactor, 1.0);
            }
            set
            {
                SetFluxCorrectionFactor(value);
            }
        }

        public double EmergencyBallastLumenFactor
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.EmergencyBallastLumenFactor, 1.0);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.EmergencyBallastLumenFactor, value);
            }
        }

        public double StandbyPower
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.StandbyPower, 0.0);
            }
            set
            {
                SetStandbyPower(value);
            }
        }

        public double ChargingPower
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.ChargingPower, 0.0);
            }
            set
            {
                SetChargingPower(value);
            }
        }

        public int NoLamps
        {
            get
            {
                // The cast to int drops any fractional part of the stored value.
                return (int)GetDialDefinedInfoValue(InfoTypes.NoLamps, 0.0);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.NoLamps, value);
            }
        }

        public bool LampCanOverridePhotometry
        {
            get
            {
                // Convert.ToInt32 rounds the stored value to the nearest integer before the
                // comparison with 1.
                return (Convert.ToInt32(GetDialDefinedInfoValue(InfoTypes.LampCanOverridePhotometry, 0.0))) == 1;
            }
            set
            {
                SetLampCanOverridePhotometry(value);
            }
        }

        public string Position
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.Position, string.Empty);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.Position, value);
            }
        }

        public double TotalLoad
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.TotalLoad, 0.0);
            }
            set
            {
                SetTotalLoad(value);
            }
        }

        public File PhotometryFile
        {
            get
            {
                foreach (File file in Files)
                {
                    if (file != null)
                    {
                        if (file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Photometry)
                            return file;
                    }
                }
                return null;
            }
            set
            {
                SetPhotometryFile(value);
            }
        }

        public int StandardLampID
        {
            get
            {
                // -1 is the fallback when no standard lamp ID is stored.
                return Convert.ToInt32(GetDialDefinedInfoValue(InfoTypes.StandardLampID, -1));
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.StandardLampID, value);
            }
        }

        public Equipment()
        {
            NodeType = (int)StructureEnums.Node.TreeNode.Equipment;
            NodeSubType = (int)StructureEnums.Node.TreeEquipmentType.Equipment;
        }

        /// <summary>
        /// The values go through the property setters, so they land in the dial-defined info values
        /// like later assignments.
        /// </summary>
        public Equipment(int id, int noLamps, double totalLoad)
        {
            ID = id;
            NodeType = (int)StructureEnums.Node.TreeNode.Equipment;
            NodeSubType = (int)StructureEnums.Node.TreeEquipmentType.Equipment;

            NoLamps = noLamps;
            TotalLoad = totalLoad;
        }

        public bool Check()
        {
            // Both values must be strictly positive; the fallbacks of 0 for unset values fail the
            // check.
            return TotalLoad > 0 && NoLamps > 0;
        }

        public string CreateHash()
        {
            // Hashes the text "NoLamps|TotalLoad"; TotalLoad is formatted with the current
            // culture, so 2 lamps at 58.5 W hash "2|58.5" or "2|58,5" depending on the decimal
            // separator.
            return MD5Hash.ComputeHash(NoLamps.ToString() + "|" + TotalLoad.ToString(System.Globalization.CultureInfo.CurrentCulture));
        }
    }
}

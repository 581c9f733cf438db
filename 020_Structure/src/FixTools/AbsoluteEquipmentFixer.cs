/*
 * Deduplicates lamp records in a database. Each lamp from GetFakeLampList becomes a FixerLamp
 * value. The first lamp with parents for a given value is kept as a prototype, and later lamps
 * equal to it have their parent links moved to the prototype and are then destroyed. Parentless
 * lamps are destroyed when IsReusableLed is null; otherwise only the first of each equal value is
 * kept. FixIssue drives the pass, then ProcessMergedLampList relinks each prototype to its lamp
 * type and the database is cleaned up. Progress is reported per row, and a finish event fires from
 * the finally block even when the pass throws.
 */
using Structure.LumSearchDataAccess;
using Structure.Objects.Deserializer;
using Structure.Repositories;

namespace Structure.FixTools {
    using Launch.Core.DBAccesss;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// The two dictionaries are never cleared, so a second FixIssue call on the same instance
    /// starts with the entries left by the first run.
    /// </summary>
    public sealed class AbsoluteEquipmentFixer : IIssueFixer, IDisposable {
        #region events
        /// <summary>
        /// Receives a string of the form current/total, e.g. 3/120 while the third of 120 rows is
        /// being processed.
        /// </summary>
        public event Action<string> ProgressChanged;
        /// <summary>
        /// Raised once per FixIssue call from its finally block, whether the pass finished or
        /// threw.
        /// </summary>
        public event Action EquipmentUpdateFinished;

        private void InvokeProgressChanged(string value) {
            ProgressChanged?.Invoke(value);
        }

        private void InvokeEquipmentUpdateFinished() {
            EquipmentUpdateFinished?.Invoke();
        }
        #endregion

        #region members
        /// <summary>
        /// Prototype lamps that have parents, keyed by lamp ID. Later lamps equal to a value here
        /// are merged into that key.
        /// </summary>
        private readonly Dictionary<int, FixerLamp> _mergedLamps = new Dictionary<int, FixerLamp>();
        /// <summary>
        /// First parentless lamp of each value whose IsReusableLed is not null, keyed by lamp ID.
        /// This set is separate from _mergedLamps, so a parentless lamp equal to a prototype is not
        /// destroyed on that account.
        /// </summary>
        private readonly Dictionary<int, FixerLamp> _unusedLamps = new Dictionary<int, FixerLamp>();
        /// <summary>
        /// Created per FixIssue call and disposed in that call's finally block. Dispose below
        /// disposes it again if it is set.
        /// </summary>
        private DBA _dba;
        /// <summary>
        /// Resolved from the DBA locator on the first merge and reused for the rest of the pass.
        /// </summary>
        private StructureRepository _structureRepository;
        #endregion

        #region Public Methods
        /// <summary>
        /// Rows are processed one at a time, then prototypes are relinked, CleanUpDatabase runs,
        /// and any remaining null IsReusableLed is set to 0. That last update must come after the
        /// loop, because ProcessLamp reads a null IsReusableLed to decide which parentless lamps to
        /// destroy. Exceptions are not caught here; they propagate after the finally block has run.
        /// </summary>
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation) {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);
            try {
                _dba.OpenDBConnection();
                using (var lampList = _dba.GetFakeLampList()) {
                    var count = 0;
                    var countMax = lampList.Rows.Count;
                    foreach (DataRow lamprow in lampList.Rows) {
                        InvokeProgressChanged($"{++count}/{countMax}");
                        ProcessLamp(lamprow);
                    }
                }
                ProcessMergedLampList();
                _dba.CleanUpDatabase();
                _dba.ExecuteDBNonQuery("UPDATE LampData SET IsReusableLed = 0 WHERE IsReusableLed is NULL;");
            } finally { 
            _dba.CloseDBConnection();
            _dba.Dispose();
            InvokeEquipmentUpdateFinished();
            }
        }

        /// <summary>
        /// For each prototype, removes its links found by DeleteNodeLinkByChildNodeType with
        /// arguments 20 and 22. When the prototype has a lamp type, it checks that node with the
        /// same arguments and links the prototype to it. A failed check throws
        /// ReferenceNotFoundException, which escapes FixIssue.
        /// </summary>
        private void ProcessMergedLampList() {
            var existings = _mergedLamps.Values.Select(x => x.Source);
            foreach (var lampGeometry in existings) {
                _dba.DeleteNodeLinkByChildNodeType(lampGeometry.ID, 20, 22);
                // A LampTypeID of -1 skips the relink, so such a prototype ends with the links
                // removed above and none re-created.
                if (lampGeometry.LampTypeID != -1) {
                    if (_dba.AssertNodeInDB(lampGeometry.LampTypeID, 20, 22) != DBA.NodeResult.Success) {
                        throw new ReferenceNotFoundException("LampTypeNode check failed!");
                    }
                    _dba.CreateLinkIfNotExists(lampGeometry.ID, StructureEnums.TableNames.Node, lampGeometry.LampTypeID, StructureEnums.TableNames.Node);
                }
            }
        }

        /// <summary>
        /// Classifies one lamp row by whether it has parent nodes and applies the merge or removal
        /// rules. The row must carry ID, LampDataID and IsReusableLed columns.
        /// </summary>
        private void ProcessLamp(DataRow row) {
            var lampID = Convert.ToInt32(row["ID"]);
            var lampDataID = Convert.ToInt32(row["LampDataID"]);
            var lamp = _dba.GetLampUsingFileCache(lampID);
            var fixerLamp = CreateFixerLamp(lamp);
            var parents = _dba.GetParentNodes(lampID);
            if (parents.Any()) {
                //insert or register as a prototype for the merge
                if (!_mergedLamps.ContainsValue(fixerLamp)) {
                    _mergedLamps.Add(lampID, fixerLamp);
                    _dba.ExecuteDBNonQuery($"UPDATE LampData SET IsReusableLed = 1 WHERE ID = {lampDataID};");
                    return;
                }
                //get the previoulsy held prototype item
                var existingKey = _mergedLamps.First(x=>x.Value.Equals(fixerLamp)).Key;
                foreach (var parentId in parents.Select(x=>x.Id)) {
                    // The repository is fetched once.
                    if (_structureRepository == null) {
                        _structureRepository = _dba.Locator.Resolve<StructureRepository>();
                    }
                    // Each parent loses its link to this lamp and gains a link to the prototype.
                    _structureRepository.DeleteLink(parentId, lampID, StructureEnums.TableNames.Node);
                    _structureRepository.CreateLinkIfNotExists(parentId, StructureEnums.TableNames.Node, existingKey, StructureEnums.TableNames.Node);
                }
                // The duplicate is destroyed only after every parent has been relinked.
                _dba.DestroyLamp(lampID);
            }
            else {
                //whitcout parents:
                //case 1: it's just an empty space
                //point it off
                if(row["IsReusableLed"] == DBNull.Value) {
                    _dba.DestroyLamp(lampID);
                    return;
                }
                //case #2: reused, but unpointed
                //holds for first run into it, otherwise destroy it
                //you might say that case #2 check is not necessary, because same objects are treated in the same way no matter what is the previous phase. But we won't logically destroy these objects in this phase, otherwise next runs might find this object prototype differently as before. We don't also bring extra complexity for phase #1. So it's easier to leave it here :-).
                if (!_unusedLamps.ContainsValue(fixerLamp)) {
                    _unusedLamps.Add(lampID, fixerLamp);
                    return;
                }
                _dba.DestroyLamp(lampID);
            }
        }

        /// <summary>
        /// Copies the lamp's identifying and LED values into a FixerLamp for the equality checks.
        /// It keeps the original in Source for ProcessMergedLampList. A null SpectrumRef or
        /// LampData would throw NullReferenceException here.
        /// </summary>
        private static FixerLamp CreateFixerLamp(LampGeometry lamp) {
            return new FixerLamp {
                Name = lamp.GetName(),
                Number = lamp.GetNumber(),
                LampType = lamp.LampTypeID,
                SpectrumId = lamp.SpectrumRef.ID,
                LightColor = lamp.GetLampColor(),
                ColorTemperature = lamp.LampData.ColorTemperature,
                Cri = lamp.LampData.ColorIndex,
                Power = lamp.LampData.Power,
                Flux = lamp.LampData.Flux,
                Source = lamp
            };
        }

        /// <summary>
        /// Ignores its argument; the answer comes entirely from the static
        /// DBA.RunAbsoluteEquipmentFixer flag.
        /// </summary>
        public bool UpdateRequired(DatabaseVersionInformation versionInformation) {
            return DBA.RunAbsoluteEquipmentFixer;
        }

        #endregion

        /// <summary>
        /// Only the DBA from the most recent FixIssue call is held, and FixIssue has already
        /// disposed it in its finally block.
        /// </summary>
        public void Dispose() {
            _dba?.Dispose();
        }
    }
}

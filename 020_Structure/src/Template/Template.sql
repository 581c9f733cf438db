-- The template catalogue database: the structure (tables, columns, indexes) of every table that the
-- program's SQL names, as the current incremental version (29) has it, and the few rows a new
-- catalogue needs. DBA.CreateDatabaseFromTemplate and DatabaseStructureUpdater write it out as is
-- (FileResource.TemplateDatabase embeds Template.tmp, built from this script).
--
-- Build (from this folder):  rm -f Template.tmp && sqlite3 Template.tmp < Template.sql
--
-- A database file is an SQLite file for the OLE DB provider's stand-in (stubs/System.Data.OleDb),
-- which reads each column's type from the declared Jet DDL word: LONG/INTEGER -> int, BIT -> bool,
-- DOUBLE -> double, DATETIME -> DateTime, TEXT(n)/VARCHAR(n) -> string, LONGTEXT (Jet's MEMO; its
-- SQLite affinity is text, so numbers written as text stay text) -> string, LONGBINARY -> byte[].
-- Text columns compare without case, as in Jet and as the stand-in creates them (COLLATE NOCASE).
-- Index names carry the table name first (Table_Index), the stand-in's form of Jet's per-table
-- index names. IDs are drawn by the code (GetNextFreeId) and written explicitly; only
-- LS_AttributeTemplate, read back with SELECT @@IDENTITY, numbers its rows itself.

-- Status markers, Property/Value pairs (DatabaseRepository, DatabaseStructureUpdater, 001 and 006).
CREATE TABLE _DatabaseStatus (Property TEXT(255) COLLATE NOCASE, Value TEXT(255) COLLATE NOCASE);
-- The template's structure version: DatabaseStructureUpdater requires it to equal its compiled
-- constant (29), and a catalogue written from the template needs no structure comparison.
INSERT INTO _DatabaseStatus (Property, Value) VALUES ('IncrementalDatabaseVersion', '29');
-- The fixers decide from this version whether a database predates their change (the newest one
-- they check is 3.11.2.0), and RegionalizationParentNodeFixer parses it as a Version: a new
-- catalogue already has the current structure and data, so no fixer applies to it.
INSERT INTO _DatabaseStatus (Property, Value) VALUES ('MinRequiredDMTVersion', '3.11.2.0');
-- Update detection (001's DbaMetadataReader, 006) reads it as a number: no update applied yet.
INSERT INTO _DatabaseStatus (Property, Value) VALUES ('DBTimestamp', '0');

-- Log entries (StructureRepository.AddLoggingInformation).
CREATE TABLE _Logging (TimeStamp DATETIME, Action LONG, ToolVersion TEXT(255) COLLATE NOCASE, Manufacturer TEXT(255) COLLATE NOCASE, Description LONGTEXT COLLATE NOCASE);

-- The node structure: nodes, their links to nodes, information, texts and rows of other tables.
CREATE TABLE Node (ID LONG, NodeTypeID LONG, NodeSubTypeID LONG, Label TEXT(255) COLLATE NOCASE);
CREATE INDEX Node_NodeTypeID ON Node (NodeTypeID);
-- The top nodes 0 to 10 (StructureEnums.TopNode: every node up to TranslatableObject = 10 is one;
-- articles hang below node 1, design categories below 2, the geometry equipment list is 3, regions
-- move from Assigned 8 to Pool 9). Their rows keep GetNextFreeId's first new node above them, so a
-- new article never becomes node 1 and links to itself. They are of no node type (-1): no NodeType
-- row matches, so type queries and GetTopNodes' joins pass over them.
INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID, Label) VALUES (0, -1, -1, ''), (1, -1, -1, ''), (2, -1, -1, ''), (3, -1, -1, ''), (4, -1, -1, ''), (5, -1, -1, ''), (6, -1, -1, ''), (7, -1, -1, ''), (8, -1, -1, ''), (9, -1, -1, ''), (10, -1, -1, '');
CREATE TABLE NodeLink (ParentID LONG, ChildID LONG, SortNo LONG);
CREATE TABLE Link (ParentID LONG, ChildID LONG, ChildTableNameID LONG, SortNo LONG);
CREATE TABLE InformationLink (ParentID LONG, ChildID LONG, SortNo LONG);
CREATE TABLE LanguageDependentInfoLink (ParentID LONG, ChildID LONG, SortNo LONG, TypeName TEXT(255) COLLATE NOCASE);
CREATE TABLE PropertyTranslation (ParentTableID LONG, ParentID LONG, LanguageDependentInfoID LONG, SortNo LONG);
-- Column order as CleanUpLumSearchAttributes inserts without a column list.
CREATE TABLE Information (ID LONG, DialDefined LONG, SortNo LONG, InformationTypeID LONG, Content LONGTEXT COLLATE NOCASE, NumericContent DOUBLE);
-- TypeName is read by MountingRepository's mounting type query. No Content index: LdiContentIndexFixer
-- removes it.
CREATE TABLE LanguageDependentInfo (ID LONG, LanguageID LONG, DialDefined LONG, SortNo LONG, LanguageDependentInfoTypeID LONG, Content LONGTEXT COLLATE NOCASE, TypeName TEXT(255) COLLATE NOCASE);

-- The enumerations' tables, filled from StructureEnums by StructureRepository.ImportEnums.
CREATE TABLE TableName (ID LONG, Content TEXT(255) COLLATE NOCASE, PrimaryKeyName TEXT(255) COLLATE NOCASE);
CREATE UNIQUE INDEX TableName_Content ON TableName (Content);
CREATE TABLE NodeType (ID LONG, Label TEXT(255) COLLATE NOCASE);
CREATE TABLE NodeSubType (ID LONG, Label TEXT(255) COLLATE NOCASE);
CREATE TABLE InformationType (ID LONG, Label TEXT(255) COLLATE NOCASE, DialDefined LONG);
CREATE TABLE LanguageDependentInfoType (ID LONG, Label TEXT(255) COLLATE NOCASE, DialDefined LONG);

-- Articles.
CREATE TABLE Article (ID LONG, InternalIdentifier TEXT(255) COLLATE NOCASE, TimeStamp DATETIME, Manufacturer TEXT(255) COLLATE NOCASE, LastModified DATETIME, ImportType TEXT(255) COLLATE NOCASE);
CREATE TABLE _ArticleStatus (ArticleID LONG, ArticleStatusID LONG);

-- Files.
CREATE TABLE FileContent (ID LONG, BinaryContent LONGBINARY, CheckSum TEXT(255) COLLATE NOCASE, FileCategory LONG, ReducedImageFileContent LONGBINARY);
CREATE INDEX FileContent_Checksum ON FileContent (CheckSum);
CREATE TABLE FileName (ID LONG, Label TEXT(255) COLLATE NOCASE, FileContentID LONG);

-- Lamps, geometry, light emitting objects, photometry.
CREATE TABLE LampData (ID LONG, Load DOUBLE, Flux DOUBLE, ColorIndex LONG, CorrectionFactor DOUBLE, LifeTime DOUBLE, CIELampTypeID LONG, EmergencyBallastLumenFactor DOUBLE, Manufacturer TEXT(255) COLLATE NOCASE, ILCOS TEXT(255) COLLATE NOCASE, Voltage DOUBLE, Socket TEXT(255) COLLATE NOCASE, ControlGearType TEXT(255) COLLATE NOCASE, Efficacy DOUBLE, IntegratedBallast LONG, ZVEI TEXT(255) COLLATE NOCASE, UtilityFrequency TEXT(255) COLLATE NOCASE, RequiredBallast LONG, BeamAngle DOUBLE, ColorTemp TEXT(255) COLLATE NOCASE, IsHidden BIT, Shape LONG, Length DOUBLE, Width DOUBLE, Height DOUBLE, EnergyLabel TEXT(255) COLLATE NOCASE, CurrentType LONG, IsAbsolutePhotometry LONG, LastModified DATETIME, MaintenanceType LONG, IsReusableLed VARCHAR(255) COLLATE NOCASE);
CREATE TABLE LampMF (ID LONG, BurningTime DOUBLE, LumenMaintenanceFactor DOUBLE, SurvivalFactor DOUBLE);
CREATE TABLE Geometry (ID LONG, GeometryTypeID LONG, Shape2DID LONG, Shape3DID LONG, SizeX DOUBLE, SizeY DOUBLE, SizeZ DOUBLE, Color LONG, Rotatable BIT, IncludedInMeasurement BIT);
CREATE TABLE GeometryModification (ID LONG, Axis LONG, BasicAngle DOUBLE, DefaultAngle DOUBLE, MinAngle DOUBLE, MaxAngle DOUBLE, Step DOUBLE, Displacement DOUBLE, MinDisplacement DOUBLE, MaxDisplacement DOUBLE);
CREATE TABLE GeometryHeightLightEmittingObject (ID LONG, HeightC0 DOUBLE, HeightC90 DOUBLE, HeightC180 DOUBLE, HeightC270 DOUBLE);
CREATE TABLE LightEmittingObjMF (ID LONG, MaintenanceInterval DOUBLE, MaintenanceFactorVeryClean DOUBLE, MaintenanceFactorClean DOUBLE, MaintenanceFactorNormal DOUBLE, MaintenanceFactorDirty DOUBLE);
CREATE TABLE PhotometryData (ID LONG, PosX DOUBLE, PosY DOUBLE, PosZ DOUBLE, RotX DOUBLE, RotY DOUBLE, RotZ DOUBLE, LumDistTypeID LONG, DimValue DOUBLE, Emergency BIT, CIELightEmittingObjTypeID LONG, ParasiticPower DOUBLE, FluxCorrectionFactor DOUBLE, LampCanOverridePhotometry BIT, LampUpdateFlag LONG, LDTInsertionSide LONG);
-- Column order: FluorescentSpectraNameFixer reads ID and Label by position (ListPosition).
CREATE TABLE Spectrum (ID LONG, Label TEXT(255) COLLATE NOCASE, Content LONGTEXT COLLATE NOCASE, Type LONG);

-- Mountings and luminaire types.
CREATE TABLE MountingTypeMapping (ID LONG, LanguageDependentInfoID LONG, RalnerenID LONG, DialDefined LONG);
CREATE TABLE MountingInformation (ID LONG, MountingTypeMappingID LONG, MountingHeight DOUBLE, DefaultDistance DOUBLE, DialDefined LONG);
CREATE TABLE LuminaireTypeInformation (ID LONG, MountingType LONG, GUIShapeID LONG, LumDistType LONG, Shape3D LONG, Shape2D LONG, DataItemPosY DOUBLE, LeoPosX DOUBLE, LeoPosY DOUBLE, LeoPosZ DOUBLE, DefaultDistanceID LONG, MountingHeightID LONG, DataItemTextXID LONG, DataItemTextYID LONG, DataItemTextZID LONG, LeoTextXID LONG, LeoTextYID LONG, LeoTextZID LONG, Picture LONG, Comment TEXT(255) COLLATE NOCASE);
CREATE TABLE GeometryValues (MountingType LONG, Shape3D LONG, Shape2D LONG, DefaultDistanceEnabled BIT, MountingHeightEnabled BIT, DataItemWidthEnabled BIT, DataItemLengthEnabled BIT, DataItemHeightEnabled BIT, LeoWidthEnabled BIT, LeoLengthEnabled BIT, PictureSet LONG, Recessed BIT);
CREATE TABLE LuminairePictures (ID LONG, BinaryContent LONGBINARY);
CREATE TABLE Shape3D (ID LONG, LanguageID LONG, Label TEXT(255) COLLATE NOCASE);
CREATE TABLE LumDistType (ID LONG, LanguageID LONG, Content TEXT(255) COLLATE NOCASE);

-- Product types of articles. ProductTypeFixer adds these three rows to every database older than
-- version 29; a new catalogue is of version 29, so it has them from the template.
CREATE TABLE ProductType (ID LONG, LanguageID LONG, Label TEXT(255) COLLATE NOCASE);
INSERT INTO ProductType (ID, LanguageID, Label) VALUES (0, 1033, '-'), (1, 1033, 'Indoor'), (2, 1033, 'Outdoor');

-- Accessory combinations (one row per accessory of a combination) and the modifications chosen
-- for an article's combination; the columns besides the indexed ones are the accessory
-- repository's.
CREATE TABLE AccessoryCombinations (ID LONG, Hash TEXT(255) COLLATE NOCASE, AccessoryNodeID LONG, SortNo LONG);
CREATE INDEX AccessoryCombinations_Id ON AccessoryCombinations (ID);
CREATE TABLE ArticleAccessoryModifications (ArticleNodeId LONG, CombinationID LONG, ModificationNodeID LONG);
CREATE INDEX ArticleAccessoryModifications_ArticleNodeId ON ArticleAccessoryModifications (ArticleNodeId);

-- Dynamic attributes (CreateAttributeEntries, AddDynAttrSortNoAndFlagColumnFixer, AddSearchTableColumns).
CREATE TABLE DA_Section (ID LONG, Name TEXT(255) COLLATE NOCASE, NodeType LONG, NodeSubType LONG);
CREATE TABLE DA_SectionNodes (SectionId LONG, NodeTypeId LONG, NodeSubTypeId LONG);
CREATE TABLE DA_Category (ID LONG, Name TEXT(255) COLLATE NOCASE, SectionId LONG, Flag BIT, SortNo INTEGER);
CREATE TABLE DA_Type (ID LONG, Name TEXT(255) COLLATE NOCASE);
CREATE TABLE DA_Attributes (ID LONG, AttributeType LONG, SectionId LONG, CategoryId LONG, SortIndex LONG, TypeName TEXT(255) COLLATE NOCASE, ProductPart VARCHAR(255) COLLATE NOCASE, SearchCategory VARCHAR(255) COLLATE NOCASE);

-- LumSearch attributes, as UpdateLumsearchTables creates them.
CREATE TABLE LS_Attribute (AttributeID Long, AttributeGroupId Long, ReplicationId VarChar(255) COLLATE NOCASE, InternalName VarChar(255) COLLATE NOCASE, ParentId Long, AttributeType Long, DataMiningKeywords VarChar(255) COLLATE NOCASE);
CREATE INDEX LS_Attribute_AttributeID ON LS_Attribute (AttributeID);
CREATE TABLE LS_AttributeText (AttributeID Long, LanguageID Long, DisplayName VarChar(255) COLLATE NOCASE);
CREATE TABLE LS_AttributeGroup (AttributeGroupID Long, ReplicationId VarChar(255) COLLATE NOCASE, InternalName VarChar(255) COLLATE NOCASE);
CREATE TABLE LS_AttributeGroupText (AttributeGroupID Long, LanguageID Long, DisplayName VarChar(255) COLLATE NOCASE);
CREATE TABLE LS_AttributeValues (ArticleNodeId Long, AttributeID Long, TextValue Text COLLATE NOCASE, MinValue Double, MaxValue Double, SingleValue Double, DataState Long, IsDataMined Long, DataMinerVersion Long);
CREATE INDEX LS_AttributeValues_ArticleNodeID ON LS_AttributeValues (ArticleNodeID);
-- A new template's number is read back with SELECT @@IDENTITY (LumsearchAttributeDataAccess).
CREATE TABLE LS_AttributeTemplate (TemplateId INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT(255) COLLATE NOCASE);
CREATE TABLE LS_AttributeTemplateValues (TemplateId Long, AttributeID Long, TextValue Text COLLATE NOCASE, MinValue Double, MaxValue Double, SingleValue Double);

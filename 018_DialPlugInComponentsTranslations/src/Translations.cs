/*
 * Exposes the string entries of an embedded .resx resource as static read-only properties, each of
 * which passes its own key and the shared culture override to one lazily created ResourceManager.
 * The first read of any string property builds that manager against this assembly, and every later
 * read reuses it. The Culture setter changes a single static field that each getter reads at call
 * time, so a new value affects later lookups on every thread. The returned strings are not cached,
 * so each property read performs a fresh lookup through the manager's per-culture resource sets.
 */
namespace Dial.PlugInComponents.Translations {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Translations {
        
        /// <summary>
        /// Holds the single ResourceManager once it is built. It stays null until the
        /// ResourceManager getter first runs and is never reset afterwards, so the base name and
        /// assembly chosen there stay fixed for the rest of the run.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture override passed to every GetString call below. It starts as null, which
        /// ResourceManager treats as the calling thread's CurrentUICulture. Because the field is
        /// static, one value set here applies to all threads instead of following each thread's own
        /// UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is internal and empty because every member is static. Code outside this
        /// assembly cannot create an instance, and no instance is needed to read any string. The
        /// attribute silences the analysis rule that flags this constructor as never called.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Translations() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built on first use rather than when the type loads, so touching
                // only Culture costs nothing. There is no lock: two threads arriving together may
                // each construct one, and the later assignment wins. Both instances point at the
                // same embedded resources, so the strings returned are the same either way.
                if ((resourceMan == null)) {
                    // The base name is the namespace-qualified class name, and it must equal the
                    // manifest name of the embedded neutral resources. Renaming the class, its
                    // namespace or the .resx file without keeping them in step makes lookups fail.
                    // The ResourceManager constructor does not check the name, so a mismatch only
                    // shows up at the first GetString, as a MissingManifestResourceException.
                    // Passing this type's assembly makes the main assembly the source of the
                    // neutral strings and the point from which culture satellite assemblies are
                    // probed.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dial.PlugInComponents.Translations.Translations", typeof(Translations).Assembly);
                    resourceMan = temp;
                }
                // Every string getter goes through this property, so whichever string is read
                // first, from anywhere, is what triggers creation of the manager.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Returns the stored override, or null when none was set. Null here does not mean
                // the invariant culture; it means each lookup uses the calling thread's
                // CurrentUICulture.
                return resourceCulture;
            }
            set {
                // The given CultureInfo is stored without validation and is read by every later
                // getter. For example, after Culture is set to de-AT, a read of any property tries
                // a de-AT satellite, then de, then the neutral resources in the main assembly, and
                // takes the first one that holds the key. Setting it back to null restores
                // per-thread behaviour. Strings a caller fetched before the change keep their old
                // text.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Every string property follows this shape: the literal key equals the property name, and
        /// the lookup runs on each read. Renaming the property alone leaves the key unchanged.
        /// Changing the literal without renaming the matching .resx entry breaks the lookup.
        /// </summary>
        public static string AboutUs {
            get {
                // GetString walks the culture fallback chain and returns null when no level holds
                // the key, so a missing entry yields null rather than an exception. It throws
                // InvalidOperationException when the entry exists but is not a string. Key
                // matching is case-sensitive because the manager's IgnoreCase is left at its
                // default of false.
                return ResourceManager.GetString("AboutUs", resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing is cached per property, so two reads separated by a change to Culture can return
        /// text in different languages. A caller that stores the result keeps the language that was
        /// current when it read.
        /// </summary>
        public static string Adjustability {
            get {
                return ResourceManager.GetString("Adjustability", resourceCulture);
            }
        }
        
        public static string AmbientTemperatureRange {
            get {
                return ResourceManager.GetString("AmbientTemperatureRange", resourceCulture);
            }
        }
        
        public static string ApplianceClass {
            get {
                return ResourceManager.GetString("ApplianceClass", resourceCulture);
            }
        }
        
        /// <summary>
        /// Application and ApplicationArea are matched as whole keys. If the longer entry is
        /// removed, its getter never returns the shorter one's text; it only falls back through the
        /// culture chain or returns null.
        /// </summary>
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        public static string ApplicationArea {
            get {
                return ResourceManager.GetString("ApplicationArea", resourceCulture);
            }
        }
        
        public static string ArticleName {
            get {
                return ResourceManager.GetString("ArticleName", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key is separate from ArticleName and ArticleNameDescending, so each of the three
        /// needs its own entry in every culture's resources. If a culture lacks only this entry,
        /// this one read falls back to the neutral text while its siblings stay translated.
        /// </summary>
        public static string ArticleNameAscending {
            get {
                return ResourceManager.GetString("ArticleNameAscending", resourceCulture);
            }
        }
        
        public static string ArticleNameDescending {
            get {
                return ResourceManager.GetString("ArticleNameDescending", resourceCulture);
            }
        }
        
        public static string ArticleNumber {
            get {
                return ResourceManager.GetString("ArticleNumber", resourceCulture);
            }
        }
        
        public static string ArticleNumberAscending {
            get {
                return ResourceManager.GetString("ArticleNumberAscending", resourceCulture);
            }
        }
        
        public static string ArticleNumberDescending {
            get {
                return ResourceManager.GetString("ArticleNumberDescending", resourceCulture);
            }
        }
        
        public static string ArticleOnWebsite {
            get {
                return ResourceManager.GetString("ArticleOnWebsite", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every read takes the same path regardless of the key: the ResourceManager property, then
        /// GetString with the shared culture. A read of Back can therefore be the one that first
        /// creates the manager.
        /// </summary>
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string Ballast {
            get {
                return ResourceManager.GetString("Ballast", resourceCulture);
            }
        }
        
        public static string BallastIntegrated {
            get {
                return ResourceManager.GetString("BallastIntegrated", resourceCulture);
            }
        }
        
        public static string BallastRequired {
            get {
                return ResourceManager.GetString("BallastRequired", resourceCulture);
            }
        }
        
        public static string Battery {
            get {
                return ResourceManager.GetString("Battery", resourceCulture);
            }
        }
        
        public static string BeamAngle {
            get {
                return ResourceManager.GetString("BeamAngle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing here joins BeamAngle with DegreesUnit. This is a separate entry, so any unit
        /// text in it comes from the resource value itself, and editing DegreesUnit does not change
        /// it.
        /// </summary>
        public static string BeamAngleWithUnit {
            get {
                return ResourceManager.GetString("BeamAngleWithUnit", resourceCulture);
            }
        }
        
        /// <summary>
        /// If no resources at all can be found for the neutral culture, this read throws
        /// MissingManifestResourceException instead of returning null. That failure affects every
        /// property equally, because all of them share the one manager.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CannotUseCatalogueInYourCountry {
            get {
                return ResourceManager.GetString("CannotUseCatalogueInYourCountry", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key here spells Datasheet in lower case after Data, unlike the DataSheet property's
        /// key. They are distinct entries, and case-sensitive matching keeps them apart.
        /// </summary>
        public static string CantExportDatasheet {
            get {
                return ResourceManager.GetString("CantExportDatasheet", resourceCulture);
            }
        }
        
        public static string CaseShape {
            get {
                return ResourceManager.GetString("CaseShape", resourceCulture);
            }
        }
        
        public static string CatalogueCantBeStarted {
            get {
                return ResourceManager.GetString("CatalogueCantBeStarted", resourceCulture);
            }
        }
        
        public static string CatalogueUpdate {
            get {
                return ResourceManager.GetString("CatalogueUpdate", resourceCulture);
            }
        }
        
        public static string CatalogueUpdateAvailable {
            get {
                return ResourceManager.GetString("CatalogueUpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal is exactly Cct in this casing. An entry stored under any other casing is
        /// not found, and the getter returns null.
        /// </summary>
        public static string Cct {
            get {
                return ResourceManager.GetString("Cct", resourceCulture);
            }
        }
        
        public static string CctWithUnit {
            get {
                return ResourceManager.GetString("CctWithUnit", resourceCulture);
            }
        }
        
        /// <summary>
        /// Ceiling, Floor and Walls are three keys this code does not relate to each other; each is
        /// fetched on its own with the shared culture.
        /// </summary>
        public static string Ceiling {
            get {
                return ResourceManager.GetString("Ceiling", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key uses the spelling Colour, as its neighbours below do. An entry spelled
        /// differently in a culture file is a different key and this getter does not find it.
        /// </summary>
        public static string Colour {
            get {
                return ResourceManager.GetString("Colour", resourceCulture);
            }
        }
        
        public static string ColourAdjustable {
            get {
                return ResourceManager.GetString("ColourAdjustable", resourceCulture);
            }
        }
        
        public static string ColourRenderingIndex {
            get {
                return ResourceManager.GetString("ColourRenderingIndex", resourceCulture);
            }
        }
        
        public static string ColourTemperature {
            get {
                return ResourceManager.GetString("ColourTemperature", resourceCulture);
            }
        }
        
        public static string ColourTemperatureAscending {
            get {
                return ResourceManager.GetString("ColourTemperatureAscending", resourceCulture);
            }
        }
        
        public static string ColourTemperatureDescending {
            get {
                return ResourceManager.GetString("ColourTemperatureDescending", resourceCulture);
            }
        }
        
        public static string ColourTemperatureWithUnit {
            get {
                return ResourceManager.GetString("ColourTemperatureWithUnit", resourceCulture);
            }
        }
        
        public static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        public static string Configurator {
            get {
                return ResourceManager.GetString("Configurator", resourceCulture);
            }
        }
        
        public static string ContactDialSupport {
            get {
                return ResourceManager.GetString("ContactDialSupport", resourceCulture);
            }
        }
        
        public static string Controllability {
            get {
                return ResourceManager.GetString("Controllability", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, it returns the raw resource text. No formatting, trimming or
        /// escaping is applied, so any markup or placeholders in the value reach the caller
        /// unchanged.
        /// </summary>
        public static string CookieSettings {
            get {
                return ResourceManager.GetString("CookieSettings", resourceCulture);
            }
        }
        
        public static string CorrectedGlareIndices {
            get {
                return ResourceManager.GetString("CorrectedGlareIndices", resourceCulture);
            }
        }
        
        public static string CorrectionSummand {
            get {
                return ResourceManager.GetString("CorrectionSummand", resourceCulture);
            }
        }
        
        public static string CorrelatedColourTemperature {
            get {
                return ResourceManager.GetString("CorrelatedColourTemperature", resourceCulture);
            }
        }
        
        public static string CorrelatedColourTemperatureWithUnit {
            get {
                return ResourceManager.GetString("CorrelatedColourTemperatureWithUnit", resourceCulture);
            }
        }
        
        public static string CreatedByRalnerenPlugin {
            get {
                return ResourceManager.GetString("CreatedByRalnerenPlugin", resourceCulture);
            }
        }
        
        public static string CreatePdfDocument {
            get {
                return ResourceManager.GetString("CreatePdfDocument", resourceCulture);
            }
        }
        
        public static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns only the text stored under the key. No date is read, stored or formatted by this
        /// class.
        /// </summary>
        public static string DatabaseDate {
            get {
                return ResourceManager.GetString("DatabaseDate", resourceCulture);
            }
        }
        
        public static string DatabaseIssueMessage {
            get {
                return ResourceManager.GetString("DatabaseIssueMessage", resourceCulture);
            }
        }
        
        public static string DatabaseNotFound {
            get {
                return ResourceManager.GetString("DatabaseNotFound", resourceCulture);
            }
        }
        
        public static string DatabaseUpdate {
            get {
                return ResourceManager.GetString("DatabaseUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        /// Members appear in case-insensitive order by key, which is why DataSheet follows
        /// DatabaseUpdate. An ordinal sort would put it before Database, because capital S sorts
        /// below lower-case b. A new property fits between its neighbours by the same rule.
        /// </summary>
        public static string DataSheet {
            get {
                return ResourceManager.GetString("DataSheet", resourceCulture);
            }
        }
        
        public static string DaylightWhite {
            get {
                return ResourceManager.GetString("DaylightWhite", resourceCulture);
            }
        }
        
        public static string DefaultTable {
            get {
                return ResourceManager.GetString("DefaultTable", resourceCulture);
            }
        }
        
        /// <summary>
        /// Only the unit text is chosen here. A number shown beside it is formatted by whatever
        /// culture the caller uses, and that culture need not match Culture.
        /// </summary>
        public static string DegreesUnit {
            get {
                return ResourceManager.GetString("DegreesUnit", resourceCulture);
            }
        }
        
        public static string Depth {
            get {
                return ResourceManager.GetString("Depth", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string Dimensions {
            get {
                return ResourceManager.GetString("Dimensions", resourceCulture);
            }
        }
        
        public static string DimensionsWithUnitMeter {
            get {
                return ResourceManager.GetString("DimensionsWithUnitMeter", resourceCulture);
            }
        }
        
        public static string DimensionsWithUnitMillimeter {
            get {
                return ResourceManager.GetString("DimensionsWithUnitMillimeter", resourceCulture);
            }
        }
        
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter supplies text only and no number. Any format placeholder in the value must be
        /// filled by the caller, for example with string.Format. If the key is missing, the null
        /// result makes string.Format throw ArgumentNullException.
        /// </summary>
        public static string DownloadSizeInMb {
            get {
                return ResourceManager.GetString("DownloadSizeInMb", resourceCulture);
            }
        }
        
        public static string Ean {
            get {
                return ResourceManager.GetString("Ean", resourceCulture);
            }
        }
        
        /// <summary>
        /// EmergencyLighting, EmergencyLightingCombined, EmergencyLightingOnly and
        /// NoEmergencyLighting are four independent keys. No member here relates them or picks
        /// among them.
        /// </summary>
        public static string EmergencyLighting {
            get {
                return ResourceManager.GetString("EmergencyLighting", resourceCulture);
            }
        }
        
        public static string EmergencyLightingCombined {
            get {
                return ResourceManager.GetString("EmergencyLightingCombined", resourceCulture);
            }
        }
        
        public static string EmergencyLightingOnly {
            get {
                return ResourceManager.GetString("EmergencyLightingOnly", resourceCulture);
            }
        }
        
        public static string EmergencyPowerSupply {
            get {
                return ResourceManager.GetString("EmergencyPowerSupply", resourceCulture);
            }
        }
        
        public static string Equipment {
            get {
                return ResourceManager.GetString("Equipment", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportFormat {
            get {
                return ResourceManager.GetString("ExportFormat", resourceCulture);
            }
        }
        
        public static string FilterArticles {
            get {
                return ResourceManager.GetString("FilterArticles", resourceCulture);
            }
        }
        
        public static string Floor {
            get {
                return ResourceManager.GetString("Floor", resourceCulture);
            }
        }
        
        /// <summary>
        /// GetString receives only the key and the culture, so the value comes back unformatted
        /// even if it holds a placeholder, and reading it never fails because of one.
        /// </summary>
        public static string FoundText {
            get {
                return ResourceManager.GetString("FoundText", resourceCulture);
            }
        }
        
        public static string FrequencyUtility {
            get {
                return ResourceManager.GetString("FrequencyUtility", resourceCulture);
            }
        }
        
        public static string FrequencyUtilityWithUnit {
            get {
                return ResourceManager.GetString("FrequencyUtilityWithUnit", resourceCulture);
            }
        }
        
        /// <summary>
        /// From and To are read independently. Nothing here builds a range from them, and a culture
        /// that translates only one of them falls back for the other alone.
        /// </summary>
        public static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        public static string GlareRating {
            get {
                return ResourceManager.GetString("GlareRating", resourceCulture);
            }
        }
        
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        public static string HeightWithUnitMeter {
            get {
                return ResourceManager.GetString("HeightWithUnitMeter", resourceCulture);
            }
        }
        
        public static string HeightWithUnitMillimeter {
            get {
                return ResourceManager.GetString("HeightWithUnitMillimeter", resourceCulture);
            }
        }
        
        public static string HertzUnit {
            get {
                return ResourceManager.GetString("HertzUnit", resourceCulture);
            }
        }
        
        /// <summary>
        /// Home and StartPage are separate keys, and nothing here makes one stand in for the other
        /// when an entry is missing.
        /// </summary>
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        public static string HourUnit {
            get {
                return ResourceManager.GetString("HourUnit", resourceCulture);
            }
        }
        
        public static string Ies {
            get {
                return ResourceManager.GetString("Ies", resourceCulture);
            }
        }
        
        /// <summary>
        /// IesXml is distinct from Ies. Because matching uses the whole key, a missing IesXml entry
        /// does not fall back to the Ies text.
        /// </summary>
        public static string IesXml {
            get {
                return ResourceManager.GetString("IesXml", resourceCulture);
            }
        }
        
        public static string IfcExport {
            get {
                return ResourceManager.GetString("IfcExport", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reads the entry under key Ik with the shared culture and, like every getter here,
        /// returns null if that key is absent from the whole fallback chain.
        /// </summary>
        public static string Ik {
            get {
                return ResourceManager.GetString("Ik", resourceCulture);
            }
        }
        
        public static string IkImpactProtectionRating {
            get {
                return ResourceManager.GetString("IkImpactProtectionRating", resourceCulture);
            }
        }
        
        public static string Ilcos {
            get {
                return ResourceManager.GetString("Ilcos", resourceCulture);
            }
        }
        
        public static string ImpressionOfSurface {
            get {
                return ResourceManager.GetString("ImpressionOfSurface", resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing here converts between meters and millimeters. Each of the three
        /// InstallationDimensions properties returns only its own stored text.
        /// </summary>
        public static string InstallationDimensions {
            get {
                return ResourceManager.GetString("InstallationDimensions", resourceCulture);
            }
        }
        
        public static string InstallationDimensionsWithUnitMeter {
            get {
                return ResourceManager.GetString("InstallationDimensionsWithUnitMeter", resourceCulture);
            }
        }
        
        public static string InstallationDimensionsWithUnitMillimeter {
            get {
                return ResourceManager.GetString("InstallationDimensionsWithUnitMillimeter", resourceCulture);
            }
        }
        
        public static string Ip {
            get {
                return ResourceManager.GetString("Ip", resourceCulture);
            }
        }
        
        public static string IpCode {
            get {
                return ResourceManager.GetString("IpCode", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unit symbols are resources too, so a culture may supply its own text. There is no
        /// hard-coded symbol behind this getter; it falls back only through the resource culture
        /// chain.
        /// </summary>
        public static string KelvinUnit {
            get {
                return ResourceManager.GetString("KelvinUnit", resourceCulture);
            }
        }
        
        public static string KilogramUnit {
            get {
                return ResourceManager.GetString("KilogramUnit", resourceCulture);
            }
        }
        
        public static string Labelling {
            get {
                return ResourceManager.GetString("Labelling", resourceCulture);
            }
        }
        
        public static string Lamp {
            get {
                return ResourceManager.GetString("Lamp", resourceCulture);
            }
        }
        
        public static string LampLifetime {
            get {
                return ResourceManager.GetString("LampLifetime", resourceCulture);
            }
        }
        
        /// <summary>
        /// LampLifetime and Lifetime are separate keys, each with its own WithUnit variant, so a
        /// culture needs four entries to cover them all.
        /// </summary>
        public static string LampLifetimeWithUnit {
            get {
                return ResourceManager.GetString("LampLifetimeWithUnit", resourceCulture);
            }
        }
        
        public static string LampLuminousFlux {
            get {
                return ResourceManager.GetString("LampLuminousFlux", resourceCulture);
            }
        }
        
        public static string LampLuminousFluxWithUnit {
            get {
                return ResourceManager.GetString("LampLuminousFluxWithUnit", resourceCulture);
            }
        }
        
        public static string LampPower {
            get {
                return ResourceManager.GetString("LampPower", resourceCulture);
            }
        }
        
        public static string LampPowerWithUnit {
            get {
                return ResourceManager.GetString("LampPowerWithUnit", resourceCulture);
            }
        }
        
        public static string LampType {
            get {
                return ResourceManager.GetString("LampType", resourceCulture);
            }
        }
        
        public static string Ldt {
            get {
                return ResourceManager.GetString("Ldt", resourceCulture);
            }
        }
        
        public static string LegalNotice {
            get {
                return ResourceManager.GetString("LegalNotice", resourceCulture);
            }
        }
        
        /// <summary>
        /// The value is returned as plain text. Nothing here checks that it forms a valid URI, so a
        /// caller that builds a Uri from it has to handle a malformed or null value.
        /// </summary>
        public static string LegalNoticeLink {
            get {
                return ResourceManager.GetString("LegalNoticeLink", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string LengthWithUnitMeter {
            get {
                return ResourceManager.GetString("LengthWithUnitMeter", resourceCulture);
            }
        }
        
        public static string LengthWithUnitMillimeter {
            get {
                return ResourceManager.GetString("LengthWithUnitMillimeter", resourceCulture);
            }
        }
        
        public static string Lifetime {
            get {
                return ResourceManager.GetString("Lifetime", resourceCulture);
            }
        }
        
        public static string LifetimeWithUnit {
            get {
                return ResourceManager.GetString("LifetimeWithUnit", resourceCulture);
            }
        }
        
        public static string LightColour {
            get {
                return ResourceManager.GetString("LightColour", resourceCulture);
            }
        }
        
        public static string LightDistribution {
            get {
                return ResourceManager.GetString("LightDistribution", resourceCulture);
            }
        }
        
        public static string LightOutputRatio {
            get {
                return ResourceManager.GetString("LightOutputRatio", resourceCulture);
            }
        }
        
        public static string LightOutputRatioWithUnit {
            get {
                return ResourceManager.GetString("LightOutputRatioWithUnit", resourceCulture);
            }
        }
        
        public static string LightOutputShape {
            get {
                return ResourceManager.GetString("LightOutputShape", resourceCulture);
            }
        }
        
        public static string LightSource {
            get {
                return ResourceManager.GetString("LightSource", resourceCulture);
            }
        }
        
        public static string LineOfVisionAcross {
            get {
                return ResourceManager.GetString("LineOfVisionAcross", resourceCulture);
            }
        }
        
        public static string LineOfVisionAlong {
            get {
                return ResourceManager.GetString("LineOfVisionAlong", resourceCulture);
            }
        }
        
        public static string LumenPerWattsUnit {
            get {
                return ResourceManager.GetString("LumenPerWattsUnit", resourceCulture);
            }
        }
        
        public static string LuminaireHasMoreEquipment {
            get {
                return ResourceManager.GetString("LuminaireHasMoreEquipment", resourceCulture);
            }
        }
        
        public static string LuminousEfficacy {
            get {
                return ResourceManager.GetString("LuminousEfficacy", resourceCulture);
            }
        }
        
        public static string LuminousEfficacyAscending {
            get {
                return ResourceManager.GetString("LuminousEfficacyAscending", resourceCulture);
            }
        }
        
        public static string LuminousEfficacyDescending {
            get {
                return ResourceManager.GetString("LuminousEfficacyDescending", resourceCulture);
            }
        }
        
        public static string LuminousEfficacyWithUnit {
            get {
                return ResourceManager.GetString("LuminousEfficacyWithUnit", resourceCulture);
            }
        }
        
        public static string LuminousFlux {
            get {
                return ResourceManager.GetString("LuminousFlux", resourceCulture);
            }
        }
        
        public static string LuminousFluxAscending {
            get {
                return ResourceManager.GetString("LuminousFluxAscending", resourceCulture);
            }
        }
        
        public static string LuminousFluxDescending {
            get {
                return ResourceManager.GetString("LuminousFluxDescending", resourceCulture);
            }
        }
        
        public static string LuminousFluxUnit {
            get {
                return ResourceManager.GetString("LuminousFluxUnit", resourceCulture);
            }
        }
        
        public static string LuminousFluxWithUnit {
            get {
                return ResourceManager.GetString("LuminousFluxWithUnit", resourceCulture);
            }
        }
        
        public static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        public static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        /// <summary>
        /// MembershipExpiredText and MembershipExpiredTitle are two lookups. After the first read
        /// for a culture, the manager reuses the resource set it has loaded, so later reads do not
        /// reread the assembly.
        /// </summary>
        public static string MembershipExpiredText {
            get {
                return ResourceManager.GetString("MembershipExpiredText", resourceCulture);
            }
        }
        
        public static string MembershipExpiredTitle {
            get {
                return ResourceManager.GetString("MembershipExpiredTitle", resourceCulture);
            }
        }
        
        public static string MembershipGoldExpiredText {
            get {
                return ResourceManager.GetString("MembershipGoldExpiredText", resourceCulture);
            }
        }
        
        public static string MembershipSilverExpiredText {
            get {
                return ResourceManager.GetString("MembershipSilverExpiredText", resourceCulture);
            }
        }
        
        public static string MeterUnit {
            get {
                return ResourceManager.GetString("MeterUnit", resourceCulture);
            }
        }
        
        public static string MillimeterUnit {
            get {
                return ResourceManager.GetString("MillimeterUnit", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        public static string MoreInfoHint {
            get {
                return ResourceManager.GetString("MoreInfoHint", resourceCulture);
            }
        }
        
        /// <summary>
        /// The number in the key is part of the name only. No count is checked or held in this
        /// class, and rewording the stored text needs no code change here.
        /// </summary>
        public static string MoreThanTenArticlesAreSelectedToCreatePdf {
            get {
                return ResourceManager.GetString("MoreThanTenArticlesAreSelectedToCreatePdf", resourceCulture);
            }
        }
        
        public static string MoreThanTenArticlesAreSelectedToExportPhotometry {
            get {
                return ResourceManager.GetString("MoreThanTenArticlesAreSelectedToExportPhotometry", resourceCulture);
            }
        }
        
        public static string MoreThanTenArticlesAreSelectedToSendToRalneren {
            get {
                return ResourceManager.GetString("MoreThanTenArticlesAreSelectedToSendToRalneren", resourceCulture);
            }
        }
        
        public static string Mounting {
            get {
                return ResourceManager.GetString("Mounting", resourceCulture);
            }
        }
        
        public static string MountingPlace {
            get {
                return ResourceManager.GetString("MountingPlace", resourceCulture);
            }
        }
        
        public static string MountingType {
            get {
                return ResourceManager.GetString("MountingType", resourceCulture);
            }
        }
        
        /// <summary>
        /// MultipleEquipmentAvailable, MultipleEquipmentHeadline and MultipleLdcsAvailable are
        /// separate entries. The last key keeps the casing Ldcs exactly as written, and the lookup
        /// is case-sensitive.
        /// </summary>
        public static string MultipleEquipmentAvailable {
            get {
                return ResourceManager.GetString("MultipleEquipmentAvailable", resourceCulture);
            }
        }
        
        public static string MultipleEquipmentHeadline {
            get {
                return ResourceManager.GetString("MultipleEquipmentHeadline", resourceCulture);
            }
        }
        
        public static string MultipleLdcsAvailable {
            get {
                return ResourceManager.GetString("MultipleLdcsAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        /// Inside this class an unqualified Name refers to this static property. It returns
        /// resource text and has nothing to do with the type's own name.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NeutralWhite {
            get {
                return ResourceManager.GetString("NeutralWhite", resourceCulture);
            }
        }
        
        public static string NoArticlesFound {
            get {
                return ResourceManager.GetString("NoArticlesFound", resourceCulture);
            }
        }
        
        public static string NoArticlesFoundForCriteria {
            get {
                return ResourceManager.GetString("NoArticlesFoundForCriteria", resourceCulture);
            }
        }
        
        public static string NoEmergencyLighting {
            get {
                return ResourceManager.GetString("NoEmergencyLighting", resourceCulture);
            }
        }
        
        public static string NominalVoltage {
            get {
                return ResourceManager.GetString("NominalVoltage", resourceCulture);
            }
        }
        
        public static string NominalVoltageWithUnit {
            get {
                return ResourceManager.GetString("NominalVoltageWithUnit", resourceCulture);
            }
        }
        
        public static string NoSocket {
            get {
                return ResourceManager.GetString("NoSocket", resourceCulture);
            }
        }
        
        /// <summary>
        /// Update, UpdateAll, UpdateAvailable, NoUpdateAvailable and OneOrMoreUpdatesAvailable each
        /// map to their own key. No getter chooses between them by any count or state.
        /// </summary>
        public static string NoUpdateAvailable {
            get {
                return ResourceManager.GetString("NoUpdateAvailable", resourceCulture);
            }
        }
        
        public static string NumberOfLamps {
            get {
                return ResourceManager.GetString("NumberOfLamps", resourceCulture);
            }
        }
        
        public static string NumberOfLeos {
            get {
                return ResourceManager.GetString("NumberOfLeos", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is upper-case OK. Because the lookup is case-sensitive, an entry stored as Ok
        /// would not be found, and this getter would return null.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OneOrMoreUpdatesAvailable {
            get {
                return ResourceManager.GetString("OneOrMoreUpdatesAvailable", resourceCulture);
            }
        }
        
        public static string OrderBy {
            get {
                return ResourceManager.GetString("OrderBy", resourceCulture);
            }
        }
        
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        public static string PageNotFoundText {
            get {
                return ResourceManager.GetString("PageNotFoundText", resourceCulture);
            }
        }
        
        public static string PageNotFoundTitle {
            get {
                return ResourceManager.GetString("PageNotFoundTitle", resourceCulture);
            }
        }
        
        public static string PdfExport {
            get {
                return ResourceManager.GetString("PdfExport", resourceCulture);
            }
        }
        
        /// <summary>
        /// Supplies only the message words. No check on any open file happens in this class.
        /// </summary>
        public static string PdfIsAlreadyOpen {
            get {
                return ResourceManager.GetString("PdfIsAlreadyOpen", resourceCulture);
            }
        }
        
        public static string PercentUnit {
            get {
                return ResourceManager.GetString("PercentUnit", resourceCulture);
            }
        }
        
        public static string PhotometryExport {
            get {
                return ResourceManager.GetString("PhotometryExport", resourceCulture);
            }
        }
        
        public static string PleaseReferToTheCatalogueForFurtherInfo {
            get {
                return ResourceManager.GetString("PleaseReferToTheCatalogueForFurtherInfo", resourceCulture);
            }
        }
        
        public static string Power {
            get {
                return ResourceManager.GetString("Power", resourceCulture);
            }
        }
        
        public static string PowerAscending {
            get {
                return ResourceManager.GetString("PowerAscending", resourceCulture);
            }
        }
        
        public static string PowerDescending {
            get {
                return ResourceManager.GetString("PowerDescending", resourceCulture);
            }
        }
        
        public static string PoweredByRalneren {
            get {
                return ResourceManager.GetString("PoweredByRalneren", resourceCulture);
            }
        }
        
        public static string PowerWithUnit {
            get {
                return ResourceManager.GetString("PowerWithUnit", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        /// The text is returned as stored. A missing entry gives null, which a caller using the
        /// value as a link has to guard against.
        /// </summary>
        public static string PrivacyPolicyLink {
            get {
                return ResourceManager.GetString("PrivacyPolicyLink", resourceCulture);
            }
        }
        
        public static string ProductFamily {
            get {
                return ResourceManager.GetString("ProductFamily", resourceCulture);
            }
        }
        
        public static string ProductGroup {
            get {
                return ResourceManager.GetString("ProductGroup", resourceCulture);
            }
        }
        
        public static string Products {
            get {
                return ResourceManager.GetString("Products", resourceCulture);
            }
        }
        
        public static string ProductType {
            get {
                return ResourceManager.GetString("ProductType", resourceCulture);
            }
        }
        
        public static string ProtectiveProperties {
            get {
                return ResourceManager.GetString("ProtectiveProperties", resourceCulture);
            }
        }
        
        /// <summary>
        /// This two-letter key is read like the others. The text returned is whatever the resources
        /// hold under Ra for the current culture chain.
        /// </summary>
        public static string Ra {
            get {
                return ResourceManager.GetString("Ra", resourceCulture);
            }
        }
        
        public static string Region {
            get {
                return ResourceManager.GetString("Region", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reset is a prefix of ResetSearch, but lookups match whole keys only, so neither getter
        /// can return the other's text.
        /// </summary>
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        public static string ResetSearch {
            get {
                return ResourceManager.GetString("ResetSearch", resourceCulture);
            }
        }
        
        public static string RoomSize {
            get {
                return ResourceManager.GetString("RoomSize", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends in the digit zero, not the letter O. The literal must match the .resx entry
        /// character for character.
        /// </summary>
        public static string RotationG0 {
            get {
                return ResourceManager.GetString("RotationG0", resourceCulture);
            }
        }
        
        public static string Safety {
            get {
                return ResourceManager.GetString("Safety", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SearchByApplication {
            get {
                return ResourceManager.GetString("SearchByApplication", resourceCulture);
            }
        }
        
        public static string SearchByProductFamily {
            get {
                return ResourceManager.GetString("SearchByProductFamily", resourceCulture);
            }
        }
        
        public static string SearchBySpecifications {
            get {
                return ResourceManager.GetString("SearchBySpecifications", resourceCulture);
            }
        }
        
        public static string SearchTablesNotFound {
            get {
                return ResourceManager.GetString("SearchTablesNotFound", resourceCulture);
            }
        }
        
        public static string SelectTargetFormatAndFormat {
            get {
                return ResourceManager.GetString("SelectTargetFormatAndFormat", resourceCulture);
            }
        }
        
        public static string SendToRalneren {
            get {
                return ResourceManager.GetString("SendToRalneren", resourceCulture);
            }
        }
        
        public static string Shape {
            get {
                return ResourceManager.GetString("Shape", resourceCulture);
            }
        }
        
        public static string ShapeAndDimensions {
            get {
                return ResourceManager.GetString("ShapeAndDimensions", resourceCulture);
            }
        }
        
        public static string Socket {
            get {
                return ResourceManager.GetString("Socket", resourceCulture);
            }
        }
        
        public static string StartPage {
            get {
                return ResourceManager.GetString("StartPage", resourceCulture);
            }
        }
        
        public static string TechnicalAndDesignSpecificationsSubjectToChange {
            get {
                return ResourceManager.GetString("TechnicalAndDesignSpecificationsSubjectToChange", resourceCulture);
            }
        }
        
        public static string Tiltable {
            get {
                return ResourceManager.GetString("Tiltable", resourceCulture);
            }
        }
        
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        public static string TotalLuminousFlux {
            get {
                return ResourceManager.GetString("TotalLuminousFlux", resourceCulture);
            }
        }
        
        public static string TotalLuminousFluxWithUnit {
            get {
                return ResourceManager.GetString("TotalLuminousFluxWithUnit", resourceCulture);
            }
        }
        
        public static string TotalPower {
            get {
                return ResourceManager.GetString("TotalPower", resourceCulture);
            }
        }
        
        public static string TotalPowerWithUnit {
            get {
                return ResourceManager.GetString("TotalPowerWithUnit", resourceCulture);
            }
        }
        
        /// <summary>
        /// Read with the same shared culture as every other property. A culture missing only this
        /// entry shows neutral text here while the surrounding labels stay translated.
        /// </summary>
        public static string UldFile {
            get {
                return ResourceManager.GetString("UldFile", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling Occured. Correcting it in the .resx alone would make this
        /// getter return null, so the literal and the entry must change together.
        /// </summary>
        public static string UnexpectedErrorOccured {
            get {
                return ResourceManager.GetString("UnexpectedErrorOccured", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string UpdateAll {
            get {
                return ResourceManager.GetString("UpdateAll", resourceCulture);
            }
        }
        
        public static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }
        
        public static string VariationOfViewerPosition {
            get {
                return ResourceManager.GetString("VariationOfViewerPosition", resourceCulture);
            }
        }
        
        public static string ViewOnArticlePage {
            get {
                return ResourceManager.GetString("ViewOnArticlePage", resourceCulture);
            }
        }
        
        public static string Voltage {
            get {
                return ResourceManager.GetString("Voltage", resourceCulture);
            }
        }
        
        public static string VoltageWithUnit {
            get {
                return ResourceManager.GetString("VoltageWithUnit", resourceCulture);
            }
        }
        
        /// <summary>
        /// VoltUnit follows VoltageWithUnit because, ignoring case, the a in Voltage sorts before
        /// the u in VoltUnit.
        /// </summary>
        public static string VoltUnit {
            get {
                return ResourceManager.GetString("VoltUnit", resourceCulture);
            }
        }
        
        public static string Walls {
            get {
                return ResourceManager.GetString("Walls", resourceCulture);
            }
        }
        
        public static string WarmWhite {
            get {
                return ResourceManager.GetString("WarmWhite", resourceCulture);
            }
        }
        
        public static string WattsUnit {
            get {
                return ResourceManager.GetString("WattsUnit", resourceCulture);
            }
        }
        
        public static string Weight {
            get {
                return ResourceManager.GetString("Weight", resourceCulture);
            }
        }
        
        /// <summary>
        /// WeightWithUnitKilogram is its own entry, so changing KilogramUnit leaves this text as it
        /// was.
        /// </summary>
        public static string WeightWithUnitKilogram {
            get {
                return ResourceManager.GetString("WeightWithUnitKilogram", resourceCulture);
            }
        }
        
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string WidthWithUnitMeter {
            get {
                return ResourceManager.GetString("WidthWithUnitMeter", resourceCulture);
            }
        }
        
        /// <summary>
        /// Adding a string means adding both the .resx entry and a getter of this shape. A getter
        /// without a matching entry compiles and returns null at run time.
        /// </summary>
        public static string WidthWithUnitMillimeter {
            get {
                return ResourceManager.GetString("WidthWithUnitMillimeter", resourceCulture);
            }
        }
    }
}

/*
 * Defines a fixed set of string flags whose values are their own names, and builds a single list
 * of all of them by reflection. Every flag is a static, get-only auto-property initialized with
 * nameof, so its value cannot change at runtime. All is filled once, during static initialization,
 * by GetAllFlagTypes reading every public static string property of this class. Any new flag is
 * added to All automatically, as long as it is a public static string property declared above All.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dial.Communication.Net.FlagTypes
{
    public static class FlagTypes
    {
        /// <summary>
        /// The value is the property's own name, so renaming a property also renames its flag
        /// string. No two flags can share a value, because property names within one class are
        /// unique.
        /// </summary>
        public static string AcceptLightShapingPart { get; } = nameof(AcceptLightShapingPart);
        public static string OfferLightShapingPart { get; } = nameof(OfferLightShapingPart);

        public static string AcceptLamp { get; } = nameof(AcceptLamp);
        public static string OfferLamp { get; } = nameof(OfferLamp);

        public static string AcceptModule { get; } = nameof(AcceptModule);
        public static string OfferModule { get; } = nameof(OfferModule);

        public static string AcceptULD { get; } = nameof(AcceptULD);
        public static string OfferULD { get; } = nameof(OfferULD);
        public static string AcceptGLDF { get; } = nameof(AcceptGLDF);
        public static string OfferGLDF { get; } = nameof(OfferGLDF);

        public static string AcceptLuminaire { get; } = nameof(AcceptLuminaire);
        public static string OfferLuminaire { get; } = nameof(OfferLuminaire);

        public static string AcceptLDT { get; } = nameof(AcceptLDT);
        public static string OfferLDT { get; } = nameof(OfferLDT);

        public static string AcceptIES { get; } = nameof(AcceptIES);
        public static string OfferIES { get; } = nameof(OfferIES);

        public static string AcceptM3D { get; } = nameof(AcceptM3D);
        public static string OfferM3D { get; } = nameof(OfferM3D);

        public static string AcceptM4D { get; } = nameof(AcceptM4D);
        public static string OfferM4D { get; } = nameof(OfferM4D);

        public static string AcceptPrintData { get; } = nameof(AcceptPrintData);
        public static string OfferPrintData { get; } = nameof(OfferPrintData);

        public static string AcceptFacadeElement { get; } = nameof(AcceptFacadeElement);
        public static string OfferFacadeElement { get; } = nameof(OfferFacadeElement);
        public static string SaveLuminaire { get; } = nameof(SaveLuminaire);
        public static string SaveLightShapingPart { get; } = nameof(SaveLightShapingPart);
        public static string SaveModule { get; } = nameof(SaveModule);
        public static string SaveLamp { get; } = nameof(SaveLamp);

        public static string HasNotInstalled { get; } = nameof(HasNotInstalled);
        public static string HasOEM { get; } = nameof(HasOEM);
        public static string HasInhouse { get; } = nameof(HasInhouse);
        public static string HasOnline { get; } = nameof(HasOnline);
        public static string IsPremium { get; } = nameof(IsPremium);
        public static string IsBlocked { get; } = nameof(IsBlocked);

        public static string SendCalculationStatus { get; } = nameof(SendCalculationStatus);
        public static string AcceptCalculationStatus { get; } = nameof(AcceptCalculationStatus);

        public static string SendCalculationRequest { get; } = nameof(SendCalculationRequest);
        public static string AcceptCalculationRequest { get; } = nameof(AcceptCalculationRequest);

        public static string Broadcast { get; } = nameof(Broadcast);

        public static string SetServerTime { get; } = nameof(SetServerTime);

        public static string SendExitCommand { get; } = nameof(SendExitCommand);

        public static string IsBasic { get; } = nameof(IsBasic);
        public static string IsStandard { get; } = nameof(IsStandard);
        public static string IsStarter { get; } = nameof(IsStarter);

        public static string HasEurope { get; } = nameof(HasEurope);
        public static string HasAsiaWithoutChina { get; } = nameof(HasAsiaWithoutChina);
        public static string HasAfrica { get; } = nameof(HasAfrica);
        public static string HasChina { get; } = nameof(HasChina);
        public static string HasNorthAmerica { get; } = nameof(HasNorthAmerica);
        public static string HasLatinAmerica { get; } = nameof(HasLatinAmerica);
        public static string HasOceania { get; } = nameof(HasOceania);

        /// <summary>
        /// Reads each public static property of type string on this class through reflection,
        /// calling GetValue with a null target because the properties are static. The type filter
        /// leaves out All itself, since it is typed IEnumerable&lt;string&gt;. Reflection does not
        /// promise any particular property order, so callers should not depend on the order of the
        /// result.
        /// </summary>
        private static IEnumerable<string> GetAllFlagTypes() =>
            typeof(FlagTypes)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(prop => prop.PropertyType == typeof(string))
                .Select(prop => (string)prop.GetValue(null));

        /// <summary>
        /// Static initializers run in textual order, so this must stay below every flag. A string
        /// property declared after it would still be null when the reflection runs and would show
        /// up in the list as null. ToList takes the snapshot once, so reflection does not run again
        /// on each enumeration.
        /// </summary>
        public static IEnumerable<string> All { get; } = GetAllFlagTypes().ToList();
    }
}

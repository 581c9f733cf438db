/*
 * Translates language codes from import data into numeric language ids using plain switch tables.
 * Any code not listed, including null or differently cased input, maps to 0.
 */
namespace Structure.LumSearchDataAccess.XmlImporter {
    internal static class LangIdConverter {
        /// <summary>
        /// Knows only two lower-case codes: "de" gives 1031 and "en" gives 2057, while "fr" or "DE"
        /// gives 0. The importer's ReadTranslations uses this, so imported translations carry only
        /// those ids or 0.
        /// </summary>
        public static int IsoToLangId(string isoCode) {
            switch (isoCode) {
                case "de":
                    return 1031;
                case "en":
                    return 2057;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Covers 35 upper-case three-letter codes. DEU and ENG give the same ids as "de" and "en"
        /// in IsoToLangId, e.g. "DEU" gives 1031, while "deu" or an unknown code gives 0.
        /// </summary>
        public static int Iso3166Alpha3ToLangId(string iso3166Alpha) {
            switch (iso3166Alpha) {
                case "CSY":
                    return 1029;
                case "DAN":
                    return 1030;
                case "DEU":
                    return 1031;
                case "ELL":
                    return 1032;
                case "ENU":
                    return 1033;
                case "ESP":
                    return 1034;
                case "FIN":
                    return 1035;
                case "FRA":
                    return 1036;
                case "HUN":
                    return 1038;
                case "ISL":
                    return 1039;
                case "ITA":
                    return 1040;
                case "NLD":
                    return 1043;
                case "NOR":
                    return 1044;
                case "PLK":
                    return 1045;
                case "PTB":
                    return 1046;
                case "RUS":
                    return 1049;
                case "SKY":
                    return 1051;
                case "SVE":
                    return 1053;
                case "TRK":
                    return 1055;
                case "DES":
                    return 2055;
                case "ENG":
                    return 2057;
                case "ESM":
                    return 2058;
                case "FRB":
                    return 2060;
                case "ITS":
                    return 2064;
                case "NLB":
                    return 2067;
                case "NON":
                    return 2068;
                case "PTG":
                    return 2070;
                case "DEA":
                    return 3079;
                case "ENA":
                    return 3081;
                case "ESN":
                    return 3082;
                case "FRC":
                    return 3084;
                case "ENC":
                    return 4105;
                case "FRS":
                    return 4108;
                case "ENZ":
                    return 4129;
                case "ENI":
                    return 6153;
                default:
                    return 0;
            }
        }


    }
}

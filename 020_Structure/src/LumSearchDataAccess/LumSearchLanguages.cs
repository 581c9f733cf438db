/*
 * Publishes a shared array of eight numeric language ids.
 */
namespace Structure.LumSearchDataAccess {
    public static class LumSearchLanguages {
        public static int[] Languages = { 2057, 1036, 1040, 1031, 1049, 1033, 1034, 2052 };
    }
}

/*
 * Runs one-off actions when the app version changes. The last version seen is kept in DataCache
 * under a fixed key. When the version differs, the current version is saved, and then each
 * registered patch whose version is above the saved one runs, in ascending order. Versions are
 * compared number by number after splitting on dots.
 */
using PeldeLix.Module.Cache;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PeldeLix.Module.Patching {

    public static class PatchingApplier {

        static readonly string KEY_VERSION = "PATCH_VERSION";

        /// <param name="patches">a Dictionary with every version, with the Action associated.</param>
        /// <param name="initialVersion">if your app is not in version '0.0.0' for the First Open. If null, it will takes the Application version.</param>
        public static void RegisterPatches(Dictionary<string, Action> patches, string initialVersion = null) {
            // DataCache must be ready before the saved version is read.
            DataCache.Initialize();

            ApplyPatches(patches, initialVersion);
        }

        static string GetSavedVersion(string initialVersion) {
            string version = DataCache.GetString(KEY_VERSION, false);
            // On the first run nothing is saved yet. The baseline is then initialVersion, or the
            // current app version when initialVersion is null; in that second case no patch runs.
            if (string.IsNullOrEmpty(version)) {
                return initialVersion ?? UnityEngine.Application.version;
            }
            return version;
        }


        static void ApplyPatches(Dictionary<string, Action> patches, string initialVersion) {
            string actualVersion = UnityEngine.Application.version;
            string savedVersion = GetSavedVersion(initialVersion);

            if (savedVersion == actualVersion) {
                // On a first run with no patches to apply, the version is still stored, so later
                // starts read it from the cache.
                if (string.IsNullOrEmpty(DataCache.GetString(KEY_VERSION, false))) {
                    SaveActualVersion();
                }
                return;
            }


            SaveActualVersion();

            // Example: with a saved "1.2.0" and patches "1.1.0", "1.3.0" and "2.0.0", the patches
            // run 1.3.0 then 2.0.0. A patch equal to the saved version is skipped.
            IEnumerable<string> versionsToApply = GetNeededversionsPatch(patches.Keys.ToArray(), savedVersion);
            foreach (string version in versionsToApply) {
                if (patches.ContainsKey(version)) {
                    patches[version]();
                }
            }
        }


        static IEnumerable<string> GetNeededversionsPatch(string[] registeredVersions, string savedVersion) {
            List<string> versions = registeredVersions.ToList();
            versions.Sort(CompareVersionString);
            foreach (string v in versions) {
                if (CompareVersionString(v, savedVersion) > 0) {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// A null v1 sorts below anything, even another null. Otherwise the parts are compared as
        /// integers, so "1.10" is above "1.9".
        /// </summary>
        public static int CompareVersionString(string v1, string v2) {
            if (v1 == null) {
                return -1;
            }
            if (v2 == null) {
                return 1;
            }

            string[] v1Array = v1.Split('.');
            string[] v2Array = v2.Split('.');
            return CompareVersionArray(v1Array, v2Array);
        }

        public static int CompareVersionArray(string[] v1Array, string[] v2Array) {
            return CompareVersionList(v1Array.ToList(), v2Array.ToList());
        }

        public static int CompareVersionList(List<string> v1List, List<string> v2List) {
            // When one list runs out first, it is the smaller version: "1.2" is below "1.2.0".
            if (v1List.Count == 0 || v2List.Count == 0) {
                if (v1List.Count == 0 && v2List.Count == 0) {
                    return 0;
                }
                if (v1List.Count == 0) {
                    return -1;
                }
                return 1;
            }
            // Int32.Parse throws on a part that is not a whole number, such as the second part of
            // "1.0-beta".
            if (Int32.Parse(v1List[0]) > Int32.Parse(v2List[0])) {
                return 1;
            }
            if (Int32.Parse(v1List[0]) < Int32.Parse(v2List[0])) {
                return -1;
            }

            // Removing the first parts empties the lists passed in. The string and array overloads
            // pass fresh copies made by ToList.
            v1List.RemoveAt(0);
            v2List.RemoveAt(0);

            return CompareVersionList(v1List, v2List);
        }


        static void SaveActualVersion() {
            DataCache.CacheValue(UnityEngine.Application.version, KEY_VERSION, -1L, TIME_UNIT.Milliseconds, true);
        }
    }
}

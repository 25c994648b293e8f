/*
 * One shared instance compares, tests equality of and hashes strings by ordinal comparison that
 * ignores case, so dictionaries, sets and sorted lists built with it agree on which strings match.
 */
namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Compares and hashes strings without regard to case.
    /// </summary>
    [Serializable]
    public sealed class CaseInsensitiveStringComparer : IEqualityComparer<string>, IComparer<string> {

        public static readonly CaseInsensitiveStringComparer Instance = new CaseInsensitiveStringComparer();

        private CaseInsensitiveStringComparer() {
        }

        public bool Equals(string x, string y) {
            return StringComparer.OrdinalIgnoreCase.Equals(x, y);
        }

        public int GetHashCode(string value) {
            // Null hashes to 0 instead of being passed on, where the ordinal comparer would throw.
            return value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(value);
        }

        public int Compare(string x, string y) {
            return StringComparer.OrdinalIgnoreCase.Compare(x, y);
        }
    }
}

namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Checks of method arguments; each throws the matching argument exception.
    /// </summary>
    public static class ArgumentValidator {

        public static void ValidateNotNull(object value, string name) {
            if (value == null) {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        ///     Throws an <see cref="ArgumentException"/> (not the null variant) for a null value.
        /// </summary>
        public static void ValidateNotNullArgumentException(object value, string name) {
            if (value == null) {
                throw new ArgumentException(name + " must not be null.", name);
            }
        }

        public static void ValidateNotNullAndEmpty(string value, string name) {
            ValidateNotNull(value, name);
            if (value.Length == 0) {
                throw new ArgumentException(name + " must not be empty.", name);
            }
        }

        /// <summary>
        ///     Checks that the list and each of its elements is not null; returns the list's count.
        /// </summary>
        public static int ValidateList<T>(IEnumerable<T> list, string name) {
            ValidateNotNull(list, name);
            int count = 0;
            foreach (T element in list) {
                if (element == null) {
                    throw new ArgumentException(name + " must not hold null elements.", name);
                }
                count++;
            }
            return count;
        }

        /// <summary>
        ///     Checks that the list is not null and holds no null or empty string.
        /// </summary>
        public static void ValidateListStrings(IEnumerable<string> list, string name) {
            ValidateNotNull(list, name);
            foreach (string element in list) {
                if (string.IsNullOrEmpty(element)) {
                    throw new ArgumentException(name + " must not hold null or empty strings.", name);
                }
            }
        }

        public static void ValidateRangeInclusive(long value, long minimum, long maximum, string name) {
            if (value < minimum || value > maximum) {
                throw new ArgumentOutOfRangeException(name, value, string.Format("{0} must be from {1} to {2}.", name, minimum, maximum));
            }
        }

        public static void ValidateNonNegative(long value, string name) {
            ValidateRangeInclusive(value, 0, long.MaxValue, name);
        }

        public static void ValidateEnumConstant<T>(T value, string name) {
            if (!Enum.IsDefined(typeof(T), value)) {
                throw new ArgumentOutOfRangeException(name, value, name + " is not a constant of " + typeof(T).Name + ".");
            }
        }
    }
}

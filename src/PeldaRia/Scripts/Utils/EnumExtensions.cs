/*
 * Flag helpers for enums: Has tests one value's bits against an enum, and GetFlags lazily yields
 * the declared members whose bits are all set in an input.
 */
using System;
using System.Collections.Generic;

namespace PeldaRia.Scripts.Utils {
    public static class EnumExtensions {
        public static bool Has<T>(this Enum type, T value) {
            try {
                // Both sides are unboxed to int, which fails for types not backed by int; the
                // catch turns that failure into false.
                return ((int) (object) type & (int) (object) value) == (int) (object) value;
            }
            catch {
                return false;
            }
        }
        
        public static IEnumerable<TEnum> GetFlags<TEnum>(this TEnum input, bool checkZero = false, bool checkCombinators = false) where TEnum : struct, IComparable, IFormattable {
            if (!typeof(TEnum).IsEnum) {
                throw new ArgumentException("T must be an enumerated type");
            }
            
            long setBits = Convert.ToInt32(input);
            if (!checkZero && setBits==0) {
                yield break;
            }
               
            foreach (TEnum value in Enum.GetValues(typeof(TEnum))) {
                long flag = Convert.ToInt32(value);
                if (flag != 0 && (setBits & flag) == flag) {
                    // Only single-bit members pass unless combinators are requested: with Read=1,
                    // Write=2, ReadWrite=3 and input 3, ReadWrite is yielded only with
                    // checkCombinators.
                    if (checkCombinators || (flag&(flag-1))==0) {
                        yield return value;
                    }
                }
            }
        }
    }
}

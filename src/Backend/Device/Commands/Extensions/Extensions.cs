/*
 * Expands a flags-style CommandType value into the defined members it contains and joins them with
 * commas for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Commands.Extensions {
    public static class Extensions {
        public static string ToLogString(this CommandType commandTypes) {
            return string.Join(", ", commandTypes.ToEnumerable());
        }

        /// <summary>
        /// HasFlag is true for any zero-valued member, so such a member, if defined, is listed for
        /// every input.
        /// </summary>
        public static IEnumerable<CommandType> ToEnumerable(this CommandType commandTypes) {
            return Enum.GetValues(typeof(CommandType)).Cast<CommandType>()
                       .Where(flag => commandTypes.HasFlag(flag));
        }
    }
}

/*
 * Configure sets the shared fastJSON defaults, and GetParameters returns either those shared
 * parameters or an adjusted copy of them.
 */
using System;
using fastJSON;

namespace PeldaRia {
	/// <summary>
    /// Default parameters for fastJson serializer
    /// </summary>
    public static class fastJSONConfigurer {
        /// <summary>
        /// Customize JSONParams
        /// </summary>
        public static void Configure() {
            // Changes global state, so it affects every later call that uses JSON.Parameters.
            JSON.Parameters.DateTimeMilliseconds = true;
            JSON.Parameters.UseExtensions = false;
            JSON.Parameters.SerializeNullValues = false;
            JSON.Parameters.UseEscapedUnicode = false;
            JSON.Parameters.UseValuesOfEnums = true;
            JSON.Parameters.UseUTCDateTime = true;
            JSON.Parameters.UseEnumsMemberAttributeNames = true;
            JSON.Parameters.FormatterIndentSpaces = 2;
        }

        public static JSONParameters GetParameters(Action<JSONParameters> paramsChangeAction = null) {
            // Without an action the shared instance itself is returned; with one, the action edits
            // the MakeCopy result, not the globals.
            if (paramsChangeAction == null) return JSON.Parameters;
            
            JSONParameters wrkParams = JSON.Parameters.MakeCopy();
            paramsChangeAction(wrkParams);
            return wrkParams;
        }
    }
}

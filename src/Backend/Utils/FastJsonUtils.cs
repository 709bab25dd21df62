/*
 * Works on fastJSON's untyped trees of string-keyed dictionaries and object lists. It strips the
 * "$type" type markers, and it turns a subtree into a typed object by serializing it back to text
 * and parsing that text as T.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using fastJSON;

namespace Sydenor.Backend.Utils
{
	public static class FastJsonUtils
	{
		public static void RemoveTypesFromJson(IDictionary<string, object> dict)
		{
			// Mutates the tree in place, recursing through nested dictionaries and lists at any
			// depth.
			dict.Remove("$type");

			foreach (var item in dict.Values)
			{
				if (item is IDictionary<string, object> dictionary)
				{
					RemoveTypesFromJson(dictionary);
				}
				else if (item is IList<object> list)
				{
					RemoveTypesFromJson(list);
				}
			}
		}

		public static void RemoveTypesFromJson(IList<object> list)
		{
			foreach (var item in list)
			{
				if (item is IDictionary<string, object> dictionary)
				{
					RemoveTypesFromJson(dictionary);
				}
				else if (item is IList<object> l)
				{
					RemoveTypesFromJson(l);
				}
			}
		}

		public static T ConvertJsonToObject<T>(IDictionary<string, object> dict, string fieldName, bool useSavedType = true)
		{
			var value = JsonConvertor.GetValue(dict, fieldName);
			if (value == null)
			{
				return default;
			}
			
			if (value is IDictionary<string, object> dictionary)
			{
				return ConvertJsonToObject<T>(dictionary, useSavedType);
			}
			
			if (value is IList<object> list)
			{
				return ConvertJsonToObject<T>(list);
			}

			// A field that holds a scalar, such as a string or a number, cannot be converted here.
			throw new NotSupportedException();
		}

		public static T ConvertJsonToObject<T>(IDictionary<string, object> dict, bool useSavedType = true)
		{
			if (!useSavedType)
			{
				// Only the top-level marker is removed, and the caller's dictionary is changed.
				dict.Remove("$type");
			}

			return JSON.ToObject<T>(JSON.ToJSON(dict));
		}

		public static T ConvertJsonToObject<T>(IList<object> list)
		{
			// we don't use saved type, there shouldn't be a saved type
			return JSON.ToObject<T>(JSON.ToJSON(list));
		}
		
		public static JSONParameters MakeCopy(this JSONParameters jsonParam, Action<JSONParameters> editAction)
		{
			// The parameterless call cannot bind to this two-argument extension, so it does not
			// recurse.
			var jsonResult = jsonParam.MakeCopy();
			editAction?.Invoke(jsonResult);
			
			return jsonResult;
		}
	}
}

/*
 * Loads the JSON text asset "externalTextAssets" from Resources on first use and keeps its EN
 * object as a string dictionary. GetText looks up strings by key and unescapes escape sequences in
 * the result.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExternalTextAssets
{
	private static bool printDebug = true;
	private static readonly string fileName = "externalTextAssets";
	private static readonly string localizationKey = "EN";

	private static Dictionary<string, string> parsedData;
	private static bool isParsed;

	public static void Parse()
	{
		if (!isParsed) {
			ParseInternal();
		}
	}

	public static string GetText(string fieldName)
	{
		if (!isParsed) {
			ParseInternal();
		}

		if (parsedData != null)
		{
			if (parsedData.ContainsKey(fieldName))
			{
				// Turns literal two-character sequences into real characters, e.g. a backslash
				// followed by n becomes a newline; escaped quotes become plain quotes.
				return parsedData[fieldName].Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\"", "\"");
			}
		}

		// An unknown key, a missing asset or a malformed EN section all give an empty string.
		return string.Empty;
	}

	private static void ParseInternal()
	{
		// The flag is set before loading, so a failed load is never retried and later lookups just
		// return empty strings.
		isParsed = true;
		TextAsset data = Resources.Load<TextAsset>(fileName);
		parsedData = new Dictionary<string, string>();

		if (data != null) {
			JSONObject json = new JSONObject (data.text);
			if (json != null && json.HasField(localizationKey)) {
				JSONObject localization = json.GetField (localizationKey);
				if (!localization.IsObject) {
					if (printDebug) {
						Debug.LogError (localizationKey + " part of Assets/Resources/" + fileName + ".txt contains wrong information!");
					}
					return;
				}

				parsedData = localization.ToDictionary ();

				if (printDebug) {
					Debug.Log (localizationKey + " part of Assets/Resources/" + fileName + ".txt is parsed successfully!");
				}
			} else {
				if (printDebug) {
					Debug.Log ("Assets/Resources/" + fileName + ".txt has no " + localizationKey + " part!");
				}
				return;
			}
		} else {
			if (printDebug) {
				Debug.LogError ("Assets/Resources/" + fileName + ".txt is missing!");
			}
			return;
		}
	}
}

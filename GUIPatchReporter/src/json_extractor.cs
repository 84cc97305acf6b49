/*
 * Pulls values out of JSON text by string matching, not parsing. setBuffer splits the text at
 * every comma and must run before getValue or getValues. Those methods find pieces containing
 * "key": and cleanLine keeps the text after the separator, strips quotes, braces and brackets, and
 * trims it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

class json_extractor {
	protected string buffer;
	protected string[] jsonLines;
	
	public json_extractor() {}
	
	public void setBuffer(string buffer) {
		char[] delimiters = { ',' };
		jsonLines = buffer.Split(delimiters);
	}
	
	public string getValue(string key) {
		key = "\"" + key + "\":";
		
		for (int i = 0; i < jsonLines.Length; i++) {
			string line = jsonLines[i];
			
			if (line.Contains(key)) return cleanLine(line);
		}
		
		// Returns an empty string when no piece matches.
		return "";
	}
	
	public string[] getValues(string key) {
		var values = new List<string>();
		
		key = "\"" + key + "\":";
		
		for (int i = 0; i < jsonLines.Length; i++) {
			string line = jsonLines[i];
			
			if (line.Contains(key)) values.Add(cleanLine(line));
		}
		
		return values.ToArray();
	}
	
	protected string cleanLine(string line) {
		string rtnStr;
		string[] lineParts;
		
		string[] localDelimiters = { "\":" };
		
		lineParts = line.Split(localDelimiters, StringSplitOptions.None);
		// A piece containing the separator more than once yields an empty string.
		if (lineParts.Length == 2) {
			rtnStr = lineParts[1].Replace("\"", "");
			rtnStr = rtnStr.Replace("}", "");
			rtnStr = rtnStr.Replace("]", "");
			return rtnStr.Trim();
		}else{ return ""; }
	}
}

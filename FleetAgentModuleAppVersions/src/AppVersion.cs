/*
 * Pairs an application name with its version text and converts them to and from a "name|version"
 * string; fromString leaves both fields unchanged when the input has no '|'.
 */
using System;

/// <summary>
/// Holds information about an application
/// </summary>
public class AppVersion {
        public string name;
        public string version;

        public AppVersion(String name) {
            this.name = name;
            this.version = "";
        }

        public AppVersion() {
        }

        public override string ToString() {
            return name + "|" + version;
        }

        public void fromString(string data) {
            string[] split = data.Split('|');
            if (split.Length > 1) {
                name = split[0];
                version = split[1];
            }
        }
}

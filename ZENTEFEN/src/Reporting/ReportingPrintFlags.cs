using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// Gibt an, bei welchen Merkmalen auf der RPF-Seite (Text&amp;Tabelle-Download) ein Druckfenster
	/// geöffnet werden soll. Außerdem dient es als Ablageort für Druckoptionen.
	/// </summary>
	[Serializable]
	public class ReportingPrintFlags {
		/// <summary>
		/// Der Standardwert für Flags. Wird genutzt, wenn ein Standardflag unbekannt ist und nicht von einer
		/// anderen Datenquelle initialisiert wurde.
		/// </summary>
		public const bool flagDefault = true;

		/// <summary>
		/// Standard-Wert für Optionen, wenn sie nicht im Druckprofil angegeben sind.
		/// </summary>
		public const bool optionDefault = true;

		/// <summary>
		/// Enthält Schlüssel/Wert-Paare vom Typ Boolean sowie weitere generische.
		/// </summary>
		public Dictionary<string, DataValue> values = new Dictionary<string,DataValue>();

		/// <summary>
		/// Erstellt eine neue Instanz dieser Klasse, die nur Standardwerte enthält.
		/// </summary>
		public ReportingPrintFlags() {
			// InitDefaults is virtual and runs from the base constructor, so an override runs
			// before the body of the derived constructor has run.
			InitDefaults();
		}

		/// <summary>
		/// Wird im Konstruktor jedes mal aufgerufen. Hier sollten alle Standardoptionen initialisiert werden.
		/// </summary>
		protected virtual void InitDefaults() {
		}

		/// <summary>
		/// Liefert den Standard-Wert des angegebenen Merkmals vom Typ Boolean.
		/// </summary>
		/// <param name="name">
		/// Der Name des Merkmals. Ist der Name ohne &lsquo;.&rsquo; aufgebaut, wird der Wert als Flag 
		/// interpretiert. Andernfalls handelt es sich um eine Option.
		/// </param>
		/// <returns>
		/// Der Standard-Wert des Merkmals.
		/// </returns>
		protected virtual bool GetBooleanDefault(string name) {
			bool hasDot = name.Contains('.');
			return hasDot ? optionDefault : flagDefault;
		}

		/// <summary>
		/// Setzt alle Optionen (also alle Boolean-Werte, die im Namen ein &quot;.&quot; haben) auf den angegebenen Wert.
		/// </summary>
		public void SetAllOptions(bool value) {
			// SetValue changes an existing DataValueBool in place and never reassigns the
			// dictionary entry, so this loop can call it while enumerating. If SetValue ever
			// replaced the entry, the enumeration would throw InvalidOperationException.
			Func<string, bool> IsOption = (s) => { return s.Contains("."); };
			foreach (var kvp in values) {
				if (IsOption(kvp.Key) && kvp.Value is DataValueBool) {
					SetValue(kvp.Key, value);
				}
			}
		}

		/// <summary>
		/// Prüft, ob das angegebene Merkmal gesetzt ist.
		/// </summary>
		/// <param name="name">Der Name des Merkmals.</param>
		/// <returns>
		/// True, wenn das Merkmal explizit gesetzt wurde, andernfalls false.
		/// </returns>
		public bool HasFlag(string name) {
			return values.ContainsKey(name);
		}

		/// <summary>
		/// Liefert den Wert des Merkmals oder den Standardwert, falls es nicht vorhanden ist.
		/// </summary>
		/// <param name="name">Der Name des gewünschten Merkmals.</param>
		/// <returns>
		/// Der Wert.
		/// </returns>
		public DataValue GetValue(string name) {
			// Negation gibt Objekt zurück -> als Bool konvertieren
			if (name.StartsWith("!")) {
				// The negated value is a new DataValueBool built by the implicit operator and is
				// never stored. Reading "!x" still adds a default entry for "x".
				return !GetBool(name.Substring(1));
			} else {
				// A read adds a missing name to values with its default. After the first GetValue
				// the name counts in HasFlag, AreEqual, GetOptions and SaveToKeyValueFile.
				if (!values.ContainsKey(name)) {
					bool hasDot = name.Contains('.');
					DataValue val = null;
					if (!hasDot) { // Aus dem System übernommene Flags sind generell booleisch
						val = new DataValueBool(GetBooleanDefault(name));
					} else {
						// The type comes from the first letter after the first dot. "table.iRows"
						// becomes DataValueInt(0) and "table.bShow" becomes a bool. A name ending
						// in "." leaves an empty string here, and indexing [0] throws
						// IndexOutOfRangeException.
						string type = name.Substring(name.IndexOf('.') + 1)[0].ToString();
						switch (type) {
							case "b":
								val = new DataValueBool(GetBooleanDefault(name));
								break;
							case "i":
								val = new DataValueInt(0);
								break;
							case "s":
								val = new DataValueString("");
								break;
							default:
								break;
						}
					}
					// An unknown type letter is not stored and yields null. The typed getters then
					// fall back to false, 0 or string.Empty through the explicit operators.
					if (val == null) return null;
					values[name] = val;
				}
			}
			return values[name];
		}

		/// <summary>
		/// Entspricht GetValue(name), typisiert aber auf Boolean.
		/// </summary>
		/// <param name="name">Der Name des gewünschten Merkmals.</param>
		/// <returns>
		/// Der Wert als bool.
		/// </returns>
		public bool GetBool(string name) {
			return (bool)GetValue(name);
		}

		/// <summary>
		/// Entspricht GetValue(prefix + &quot;.&quot; + name), typisiert aber auf Boolean.
		/// </summary>
		/// <param name="prefix">Ein Präfix zum Namen.</param>
		/// <param name="name">Der Name des gewünschten Merkmals.</param>
		/// <returns>
		/// Der Wert als bool.
		/// </returns>
		public bool GetBool(string prefix, string name) {
			return (bool)GetValue(prefix + "." + name);
		}

		/// <summary>
		/// Entspricht GetValue(name), typisiert aber auf Integer.
		/// </summary>
		/// <param name="name">Der Name des gewünschten Merkmals.</param>
		/// <returns>
		/// Der Wert als int.
		/// </returns>
		public int GetInt(string name) {
			return (int)GetValue(name);
		}

		/// <summary>
		/// Entspricht GetValue(name), typisiert aber auf String.
		/// </summary>
		/// <param name="name">Der Name des gewünschten Merkmals.</param>
		/// <returns>
		/// Der Wert als string.
		/// </returns>
		public string GetString(string name) {
			return (string)GetValue(name);
		}

		/// <summary>
		/// Gibt alle Einstellungen für von der Gruppe umschlossene Einstellungen zurück.
		/// </summary>
		/// <param name="name">Der Name der gesamten Optionen, deren Schlüssel zurückgegeben werden.</param>
		/// <returns>Alle Schlüssel/Optionen.</returns>
		public IEnumerable<DataValue> GetOptions(string name) {
			// Only names of the form name + "." + rest match, at any depth. The query is lazy and
			// reads values when it is enumerated, not when it is called.
			return values.Where((pair) => { return pair.Key.StartsWith(name + "."); })
				.Select((pair) => { return pair.Value; });
		}

		/// <summary>
		/// Setzt den Wert eines Merkmals. Ist dieser bool, int oder string, wird automatisch der passende 
		/// Merkmalstyp gewählt.
		/// </summary>
		/// <param name="name">Der Name des Merkmals.</param>
		/// <param name="value">
		/// Der Wert (muss vom Typ Boolean, Integer oder String sein).
		/// </param>
		/// <returns>True, wenn der Wert geändert wurde oder neu ist, sonst false.</returns>
		public bool SetValue(string name, object value) {
			// The "!" prefix is inverted only for bool values. With int or string values the key
			// is stored with the "!" as written.
			if (name.StartsWith("!") && value is bool) {
				return SetValue(name.Substring(1), !(bool)value);
			}
			bool changed = false;
			DataValue oldValue = null;
			if (values.ContainsKey(name)) {
				oldValue = values[name];
			}

			// Values that are not bool, int or string are ignored, and the method returns false.
			// An existing entry of a different DataValue type throws instead of being replaced.
			if (value is bool) {
				if (oldValue != null) {
					if (!(oldValue is DataValueBool)) {
						throw new Exception(string.Format("Der Wert \"{0}\" ist bereits vorhanden, hat jedoch den Typ {1} (erwartet wurde {2}).",
							name, oldValue.GetType().FullName, typeof(DataValueBool).FullName));
					}

					changed = (oldValue as DataValueBool).value != (bool)value;
					(oldValue as DataValueBool).value = (bool)value;
				} else {
					changed = true;
					values[name] = new DataValueBool((bool)value);
				}
			} else if (value is int) {
				if (oldValue != null) {
					if (!(oldValue is DataValueInt)) {
						throw new Exception(string.Format("Der Wert \"{0}\" ist bereits vorhanden, hat jedoch den Typ {1} (erwartet wurde {2}).",
							name, oldValue.GetType().FullName, typeof(DataValueInt).FullName));
					}

					changed = (oldValue as DataValueInt).value != (int)value;
					(oldValue as DataValueInt).value = (int)value;
				} else {
					changed = true;
					values[name] = new DataValueInt((int)value);
				}
			} else if (value is string) {
				if (oldValue != null) {
					if (!(oldValue is DataValueString)) {
						throw new Exception(string.Format("Der Wert \"{0}\" ist bereits vorhanden, hat jedoch den Typ {1} (erwartet wurde {2}).",
							name, oldValue.GetType().FullName, typeof(DataValueString).FullName));
					}

					changed = (oldValue as DataValueString).value != (string)value;
					(oldValue as DataValueString).value = (string)value;
				} else {
					changed = true;
					values[name] = new DataValueString((string)value);
				}
			}
			return changed;
		}

		/// <summary>
		/// Speichert alle Merkmale und Optionen in eine Text-Datei.
		/// </summary>
		/// <param name="fileName">Der Dateiname.</param>
		public void SaveToKeyValueFile(string fileName) {
			StringBuilder sb = new StringBuilder();
			foreach (var kvp in values) {
				string type;
				if (kvp.Value is DataValueBool) type = "bool";
				else if (kvp.Value is DataValueInt) type = "int";
				else if (kvp.Value is DataValueString) type = "string";
				else continue;

				// Each line has the form "bool name = True". The loader trims the value, so
				// leading or trailing blanks in strings are lost, and a line break inside a string
				// breaks the format.
				sb.AppendLine(string.Format("{0} {1} = {2}", type, kvp.Key, kvp.Value));
			}
			File.WriteAllText(fileName, sb.ToString());
		}

		/// <summary>
		/// Lädt die Merkmale und Optionen von einer Text-Datei. Dadurch werden die alten Werte überschrieben,
		/// nicht hinzugefügt!
		/// </summary>
		/// <param name="printFlags">Die zu füllenden Merkmale.</param>
		/// <param name="fileName">Der Dateiname.</param>
		public static void LoadFromKeyValueFile(ReportingPrintFlags printFlags, string fileName) {
			printFlags.FillFromKeyValueFile(fileName);
		}

		/// <summary>
		/// Lädt die Merkmale und Optionen von einer Text-Datei. Dadurch werden die alten Werte überschrieben,
		/// nicht hinzugefügt!
		/// </summary>
		/// <param name="fileName">Der Dateiname.</param>
		public void FillFromKeyValueFile(string fileName, bool ignoreErrors = false) {
			// Existing values are dropped first. If an exception occurs partway, the object keeps
			// only the lines read so far.
			values.Clear();
			foreach (var line in File.ReadAllLines(fileName)) {
				string tLine = line.Trim();
				int space = tLine.IndexOf(' ');
				int equal = tLine.IndexOf('=');
				// Lines starting with '#' and blank lines are always skipped. A line whose first
				// space comes after its '=', such as "a=b c", counts as malformed.
				if (tLine.StartsWith("#") || space < 0 || equal < 0 || space > equal) { // Anwenderdefinierter Kommentar oder Fehler
					if (!ignoreErrors && !tLine.StartsWith("#") && !string.IsNullOrWhiteSpace(tLine)) {
						throw new Exception("Die Zeile konnte nicht eingelesen werden.\n\nVermutlich handelt es sich bei der Datei \"" + Path.GetFileName(fileName) + "\" nicht um ein WELSALIN Helena-Druckprofil.");
					}
					continue;
				}


				string type = tLine.Substring(0, space).ToLowerInvariant();
				string name = tLine.Substring(space + 1, equal - space - 1).Trim();
				string value = tLine.Substring(equal + 1).Trim();

				DataValue val;
				if (type == "bool") {
					// Convert.ToBoolean accepts "True"/"False" in any case. A bad value throws
					// FormatException even when ignoreErrors is set.
					val = new DataValueBool(Convert.ToBoolean(value));
				} else if (type == "int") {
					val = new DataValueInt(Convert.ToInt32(value));
				} else if (type == "string") {
					val = new DataValueString(value);
				} else {
					if (ignoreErrors) continue;
					throw new Exception("Unbekannter Datentyp \"" + type + "\".\n\nVermutlich handelt es sich bei der Datei \"" + Path.GetFileName(fileName) + "\" nicht um ein WELSALIN Helena-Druckprofil.");
				}

				// Add throws ArgumentException if a name appears twice in the file, regardless of
				// ignoreErrors.
				values.Add(name, val);
			}
		}

		/// <summary>
		/// Vergleicht die Merkmale von zwei ReportingPrintFlags
		/// </summary>
		/// <param name="a">ReportingPrintFlags 1</param>
		/// <param name="b">ReportingPrintFlags 2</param>
		/// <returns>true, wenn die beiden Merkmale und ihre Werte gleich sind.</returns>
		public static bool AreEqual(ReportingPrintFlags a, ReportingPrintFlags b) {
			// Entries are compared through DataValue equality, by runtime type and value. Defaults
			// that GetValue inserted on either side count as entries.
			return a.values.Count == b.values.Count && a.values.Aggregate(true, (current, pair) => { return current && b.values.ContainsKey(pair.Key) && b.values[pair.Key] == pair.Value; });
		}

		/// <summary>
		/// Setzt alle booleschen Flags auf einen bestimmten Wert.
		/// </summary>
		/// <param name="value">Der Wert</param>
		/// <param name="onlyOptions">Gibt an, ob nur die Optionen gesetzt werden sollen. Default ist false.</param>
		public void SetAllBooleanFlags(bool value, bool onlyOptions = false) {
			foreach (var kvp in values) {
				if (!onlyOptions || kvp.Key.Contains(".")) {
					// Keys starting with "general." are never changed here, unlike in
					// SetAllOptions.
					if (!kvp.Key.StartsWith("general.") && kvp.Value is DataValueBool) {
						(kvp.Value as DataValueBool).value = value;
					}
				}
			}
		}

		/// <summary>
		/// Erstellt eine Kopie des aktuellen ReportingPrintFlag-Objektes.
		/// </summary>
		/// <returns>Die Kopie.</returns>
		public ReportingPrintFlags Copy() {
			// The copy is always a plain ReportingPrintFlags, even for a derived instance. It gets
			// new DataValue objects, so changing the copy does not affect this instance.
			ReportingPrintFlags pf = new ReportingPrintFlags();
			foreach (var kvp in values) {
				pf.SetValue(kvp.Key, kvp.Value.GetValue());
			}
			return pf;
		}

		/// <summary>
		/// Setzt den Wert einer booleschen Option auf den Standardwert.
		/// </summary>
		/// <param name="name">Der Name der Option.</param>
		public void SetDefaultBooleanValue(string name) {
			// This overwrites an existing value and throws if the existing entry is not a bool.
			SetValue(name, GetBooleanDefault(name));
		}

		#region Klassendefinitionen
		/// <summary>
		/// Etwas, dass es erlaubt bool, int und string innerhalb eines ReportingPrintFlags-Objekts abzuspeichern.
		/// </summary>
		[Serializable]
		public abstract class DataValue {
			public override bool Equals(object obj) {
				// A DataValueInt(0) never equals a DataValueBool(false), because the runtime types
				// must match.
				if (this is DataValueBool) return obj is DataValueBool && (obj as DataValueBool).value == (this as DataValueBool).value;
				if (this is DataValueInt) return obj is DataValueInt && (obj as DataValueInt).value == (this as DataValueInt).value;
				if (this is DataValueString) return obj is DataValueString && (obj as DataValueString).value == (this as DataValueString).value;
				return this == (obj as DataValue);
			}

			public object GetValue() {
				if (this is DataValueBool) return (this as DataValueBool).value;
				if (this is DataValueInt) return (this as DataValueInt).value;
				if (this is DataValueString) return (this as DataValueString).value;
				return null;
			}

			public static bool operator ==(DataValue v1, DataValue v2) {
				// Object.Equals is used for the null checks so this operator does not call itself.
				if (!Object.Equals(v1, null)) return v1.Equals(v2);
				return Object.Equals(v2, null);
			}

			public static bool operator !=(DataValue v1, DataValue v2) {
				return !(v1 == v2);
			}

			public static implicit operator DataValue(bool value) {
				return new DataValueBool(value);
			}

			/// <summary>
			/// A null DataValue or one of another type converts to false. The int and string
			/// operators fall back to 0 and string.Empty in the same way.
			/// </summary>
			public static explicit operator bool(DataValue value) {
				return (value is DataValueBool) ? (value as DataValueBool).value : false;
			}

			public static explicit operator int(DataValue value) {
				return (value is DataValueInt) ? (value as DataValueInt).value : 0;
			}

			public static explicit operator string(DataValue value) {
				return (value is DataValueString) ? (value as DataValueString).value : string.Empty;
			}

			public override int GetHashCode() {
				return base.GetHashCode();
			}
		}

		/// <summary>
		/// Erlaubt es ein bool-Wert innerhalb einer ReportingPrintFlags-Objektes abzuspeichern.
		/// </summary>
		[Serializable]
		public class DataValueBool : DataValue {
			public bool value;

			public DataValueBool(bool value) {
				this.value = value;
			}

			public override string ToString() {
				return value.ToString();
			}
		}

		/// <summary>
		/// Erlaubt es ein int-Wert innerhalb einer ReportingPrintFlags-Objektes abzuspeichern.
		/// </summary>
		[Serializable]
		public class DataValueInt : DataValue {
			public int value;

			public DataValueInt(int value) {
				this.value = value;
			}

			public override string ToString() {
				return value.ToString();
			}
		}

		/// <summary>
		/// Erlaubt es ein string-Wert innerhalb einer ReportingPrintFlags-Objektes abzuspeichern.
		/// </summary>
		[Serializable]
		public class DataValueString : DataValue {
			public string value;

			public DataValueString(string value) {
				this.value = value;
			}

			public override string ToString() {
				return value;
			}
		}
		#endregion
	}
}

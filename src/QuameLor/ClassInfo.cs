/*
 * ClassInfo holds one catalog entry: its family, genus and species, its bundle id and icon name,
 * pay and ok flags, a species offset, and index fields exposed through plain get/set properties.
 * UIFamilyHead holds a family tab's name, its tooltip text (empty at start) and the GUIStyle whose
 * backgrounds CatalogPanel fills.
 */
using UnityEngine;

using LitJson;
namespace QuameLor {
	public class ClassInfo {
		public string family;
		public string genus;
		public string species;
		public string id;
		public string icon;
		public bool pay;
		public bool ok = true;

		public int speciesOffset;
		protected int familyIdx;
		protected int genusIdx;
		protected int speciesIdx;

		public ClassInfo(string family, string genus, string species, string id, bool pay, bool ok) {
			this.family = family;
			this.genus = genus;
			this.species = species;
			this.id = id;

			this.pay = pay;
			this.ok = ok;
		}

		/// <summary>
		/// Four-argument form; pay defaults to false and ok to true.
		/// </summary>
		public ClassInfo(string family, string genus, string species, string id) : this(family, genus, species, id, false, true) { 
		}

		public int FamilyIndex {
			get {
				return familyIdx;
			}
			set {
				familyIdx = value;
			}
		}

		public int GenusyIndex {
			get {
				return genusIdx;
			}
			set {
				genusIdx = value;
			}
		}

		public int SpeciesIndex {
			get {
				return speciesIdx;
			}
			set {
				speciesIdx = value;
			}
		}
	}

	public class UIFamilyHead {
		public string familyName;
		public string familyTips;
		public GUIStyle headStyle;

		public UIFamilyHead(string title) {
			this.familyName = title;
			this.familyTips = string.Empty;
			this.headStyle = new GUIStyle();
		}
	}
}

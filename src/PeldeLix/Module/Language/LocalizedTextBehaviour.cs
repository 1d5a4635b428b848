using UnityEngine;
using UnityEngine.UI;
using System;

namespace PeldeLix.Module.Language{

	/// <summary>
	/// Localized text behaviour.
	///	Can be can the Mesh/Text componnent
	///	The value can or be set manualy by the script or static in the Unity editor.
	///	</summary>
	public class LocalizedTextBehaviour : MonoBehaviour {

		/// <summary>
		///	Which value you want to display from the Json translation file.
		///</summary>
		public string LocalizedKey;
		
		/// <summary>
		/// Exactly one of text or textMesh is used, chosen in Start by isText.
		/// </summary>
		private Text text;
		private TextMesh textMesh;
		
		/// <summary>
		/// The default value.
		/// Used only if usesValue is true.
		/// </summary>
		public string defaultValue = string.Empty;
		
		/// <summary>
		/// The text mesh sorting layer.
		/// Used if an TextMesh componnent is found
		/// </summary>
		public string textMeshSortingLayer = string.Empty;
		
		//Determines if there is the char '{<int>}' or equivalent for the number in the string, to replace, after
		public bool usesValue = false;

		/// <summary>
		/// Substituted into the translated string with String.Format when usesValue is set.
		/// </summary>
		string _val = string.Empty;

		bool isText = true;


		//VALUE
		public string val { 
			// Setting the value immediately refreshes the displayed text.
			get{
				return _val;
			}
			set{
				_val = value;
				UpdateText();
			}
		}

		// Use this for initialization
		void Start () {
			// A Text component takes precedence over a TextMesh when both exist.
			text = this.GetComponent<Text>();

			if(text == null){
				textMesh = this.GetComponent<TextMesh>();
				if(textMesh == null){
					throw new Exception("LocalizedText need a Text or TextMesh component !");
				}
				isText = false;
				if(textMeshSortingLayer != string.Empty){ // change layer mesh
					// Requires a MeshRenderer, which a TextMesh normally has.
					this.GetComponent<MeshRenderer>().sortingLayerName = textMeshSortingLayer;
				}
			}
			// Setting val also triggers the first UpdateText; a value set before Start is kept.
			val = _val == string.Empty ? defaultValue : _val;

		}
		/// <summary>
		/// Updates the text.
		/// </summary>
		public void UpdateText(){
			// Does nothing until LocalizedTranslate.Init and Start have run; the text is not
			// refreshed automatically afterwards.
			if(!LocalizedTranslate.isInitialized() || (text == null && textMesh == null)){
				return;
			}
			if(isText){
				if(usesValue){
					// The translation must contain a placeholder like {0} for val to appear; a
					// malformed format string throws.
					text.text = String.Format(LocalizedTranslate.GetLocalized(LocalizedKey),val);
				}else{
					text.text = LocalizedTranslate.GetLocalized(LocalizedKey);
				}
			}else{
				if(usesValue){
					textMesh.text = String.Format(LocalizedTranslate.GetLocalized(LocalizedKey),val);
				}else{
					textMesh.text = LocalizedTranslate.GetLocalized(LocalizedKey);
				}
			}
		}

		/// <summary>
		/// Sets the value and update text
		/// </summary>
		/// <param name="o">Object's value.</param>
		public void setValue(object o){
			// Throws on null.
			val = o.ToString();
		}
	
	}
}

using System.Collections.Generic;
using UnityEngine;
using PeldeLix.Libs.JSON;
using System.IO;
using System;
using PeldeLix.Tools.NET;
using PeldeLix.API.NET;
using RSG;

/// <summary>
/// Language modules.
/// </summary>
namespace PeldeLix.Module.Language {
    /// <summary>
    /// Lit le fichier Translation.json depuis le StreamingAssets.
    /// Donne la chaîne de caractère associé à une clé.
    /// </summary>
    public class LocalizedTranslate {

        /// <summary>
        /// Singleton, created once by Init and never replaced.
        /// </summary>
        static LocalizedTranslate _instance;

        //Dictionnaire Clé=>Valeur
        Dictionary<string, WordTranslation> translates;

        bool backfailed = false;

        string routeToBack;

        LocalizedTranslate(string route, string path) {
            routeToBack = route;

            translates = new Dictionary<string, WordTranslation>();

            // LoadBack is always called with null here, so it is rejected at once and the local
            // file is loaded instead; a file that can't be loaded fails the constructor, and Init.
            Exception failed = null;
            LoadBack(null).Catch((Exception err) => {
                LoadLocalFile(path);
            }).Catch((Exception err) => failed = err);
            if (failed != null) {
                throw failed;
            }
        }

        /// <summary>
        /// Initialize the instance.
        /// </summary>
        /// <returns>The singleton.</returns>
        /// <param name="route">Route.</param>
        /// <param name="path">Path.</param>
        public static LocalizedTranslate Init(string route, string path = null) {
            // Init(null) returns the existing instance if any, and null otherwise.
            if(_instance == null && route == null && path == null){
                return null;
            }
            if (_instance == null) {
				_instance = new LocalizedTranslate(route, path);
            }
            return _instance;
        }
        
        /// <summary>
        /// Retourne la valeur en fonction de la clé donnée en paramètre
        /// Si la clé est inconnue, retourne la clé en paramètre.
        /// </summary>
        /// <param name="key">Clé donnée</param>
        public static string GetLocalized(string key, string language = null) {
            if (_instance == null) {
                throw new Exception("LocalizedTranslate not initialized.");
            }
            if(language == null){
                language = LanguageConverter.GetSystemLanguageFormated();
            }

			// Retries the back end on every lookup while it is marked failed.
			if (_instance.backfailed) {
				_instance.LoadBack(_instance.routeToBack);
			}

			WordTranslation result;

            //si obtenu, retourner la valeur, sinon, retourner la clé originale.
            if (_instance.translates.TryGetValue(key, out result)) {
                // Falls back to English when the language is missing; a word without "en" throws.
                return result.TryGetTranslation(language);
            } else {
                // Unknown keys are shown as the key itself, which makes missing translations
                // visible on screen.
                return key;
            }
        }

        /// <summary>
        /// Check si LocalizedTranslate a été initializé
        /// </summary>
        /// <returns></returns>
        public static bool isInitialized() {
            return _instance != null;
        }
        
        void LoadLocalFile(string path) {
            // The path is relative to StreamingAssets; this uses File, which cannot read
            // StreamingAssets on platforms where they sit inside a packed archive.
            string completePath = Application.streamingAssetsPath + "/" + path;
            //vérifier existence du fichier
            if (!File.Exists(completePath)) {
                throw new Exception("Cannot find Translation.json in StreamingAssets folder.");
            }
            //lire et Convertir le fichier JSON en class JSONClass et parser le JSON
            JSONNode json = JSONNode.Parse(File.ReadAllText(completePath));
            if(json == null){
                throw new Exception("Invalid Path.");
            }
            FillDictionary(json.AsObject);
        }
        
        IPromise<APIResponse> LoadBack(string route){
            if(route == null){
                return Promise<APIResponse>.Rejected(new Exception("Route null."));
            }
			return WebRequest.PostRequest(route).Then( (JSONNode jsnode) =>{
				APIResponse ApiRes = new APIResponse( jsnode.AsObject );
                // A successful response replaces all loaded translations.
                backfailed = false;
				FillDictionary(ApiRes.Data);

				return ApiRes;
			});
        }

        void FillDictionary(JSONObject js){
            // Cleared first so a reload fully replaces the previous set; duplicate keys within one
            // source would throw.
            translates.Clear();
            foreach (string key in js.Keys){
                translates.Add(key,new WordTranslation(js[key].AsObject));
            }
        }
    }


	/// <summary>
	/// Represent a word translated in multiple languages.
	/// </summary>
	public class WordTranslation : JSONBasedClass{

		/// <summary>
		/// Maps language code to translated text for one key.
		/// </summary>
		Dictionary<string,string> translations;

		public WordTranslation(JSONObject json){
			Init(json);
		}

		/// <summary>
		/// Tries the get translation.
		/// </summary>
		/// <returns>The word translation.</returns>
		/// <param name="key">Key for the language.</param>
		public string TryGetTranslation(string key){
			string val;
			if(translations.TryGetValue(key, out val)){
				return val;
			}else{
				// Throws when neither the requested language nor "en" exists.
				return translations["en"];
			}
		}

		public void Init(JSONObject json){
			
			translations = new Dictionary<string, string>();
			foreach(string key in json.Keys){
				translations.Add(key, json[key]);
			}
		}

		public JSONObject ToJSON(){
			JSONObject json = new JSONObject();
			foreach(KeyValuePair<string,string> kvp in translations){
				json[kvp.Key] = kvp.Value;
			}
			return json;
		}

		public string GetPageIndex(string pageIndexKey){
			return null;
		}

		public override string ToString(){
			string result = string.Empty;
			foreach(KeyValuePair<string,string> kvp in translations){
				result += "{" + kvp.Key + ", " + kvp.Value + "} ";
			}
			return result;
		}
	}

}

/*
 * Holds the list of installed languages and picks one from the device language, falling back to
 * the entry at defaultLanguageIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

namespace Localization {
	public class Languages : ScriptableObject {

		[SerializeField]
		List<Language> languages;

		[SerializeField]
		int defaultLanguageIndex = 0;
		public Language defaultLanguage => languages[defaultLanguageIndex];

        public List<Language> All() => languages;

        public string Auto()
        {
            // English devices get an id based on the region: GB and AU map to en-GB and en-AU, and
            // any other region to "en", without checking the list.
            if( Application.systemLanguage == SystemLanguage.English)
            {
                string countryCode = RegionInfo.CurrentRegion?.ToString().ToUpper();

                // US English by default
                if (countryCode == "GB")    return "en-GB";
                if (countryCode == "AU")    return "en-AU";


                return "en";
            }

            //
            // Loop through languages installed in the game
            foreach( Language lang in languages)
            {
                if( lang.systemLanguage == Application.systemLanguage)
                {
                    return lang.id;
                }
            }

            // Didn't find a match
            return defaultLanguage.id;
        }


        /// <summary>
        /// Unlike Auto, English gets no regional handling here, and the result is the first list
        /// entry with the same system language.
        /// </summary>
        public Language AutoLanguage()
        {
            //
            // Loop through languages installed in the game
            foreach( Language lang in languages)
            {
                if( lang.systemLanguage == Application.systemLanguage)
                {
                    return lang;
                }
            }

            // Didn't find a match
            return defaultLanguage;
        }

        public Language GetByName( string _language)
        {
            if( _language == "auto")
            {
                // "auto" is turned into an id first and then matched like any other id; an id not
                // in the list, including a regional one that isn't installed, gives the default
                // language.
                _language = Auto();
            }

            foreach( Language lang in languages)
            {
                if( lang.id == _language)
                {
                    return lang;
                }
            }

            return defaultLanguage;
        }
	}
}

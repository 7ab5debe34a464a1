using System.Collections.Generic;
using System.Linq;
using BarcodeScanner.Models;

namespace BarcodeScanner.Helpers
{
    /// <summary>
    /// Fixed list of the languages the app's resources are translated into, built once for the
    /// singleton.
    /// </summary>
    public class LanguageSupport
    {
        #region Singleton

        private static readonly LanguageSupport _instance = new LanguageSupport();

        private List<LanguageModel> _languageList = new List<LanguageModel>();

        private LanguageSupport()
        {
            _languageList = new List<LanguageModel>()
            {
                new LanguageModel() { DisplayName = "English", ShortName = "en" },
                new LanguageModel() { DisplayName = "한국어", ShortName = "ko" }
            };
        }

        /// <summary>
        /// Singleton LanguageSupport instance.
        /// </summary>
        public static LanguageSupport Instance { get => _instance; }
        #endregion

        public List<LanguageModel> LanguageList => _languageList;

        /// <summary>
        /// The culture names of LanguageList, in the same order.
        /// </summary>
        public List<string> LanguageListShort => _languageList.Select(l => l.ShortName).ToList();
    }
}

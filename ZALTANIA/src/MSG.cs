/*
 * Looks up localized UI strings from file-based .resources files in the Resources folder under the
 * application's startup directory. The INSTANCE property builds the single object on first use: it
 * picks the file by the culture code in ExcelControl.strCulture, loads its invariant-culture
 * resource set and copies its string entries into a table. ChangeLanguage later swaps in another
 * file. The static _LS method is the lookup path; it reads the current resource set, turns literal
 * \n sequences into line breaks, and falls back to the key itself when a string is missing or the
 * lookup fails.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;
using System.Collections;
using System.Drawing;

namespace ZALTANIA
{
	public class MSG
	{
        /// <summary>
        /// Manager for the currently chosen language file. ChangeLanguage replaces it after
        /// releasing the old one.
        /// </summary>
        private ResourceManager _resManager = null;
        private Hashtable _strTable = null;
        private Hashtable _strTableEn = null;
        private Hashtable _notExistEngTable = null;
        private Hashtable _notExistLocTable = null;

        public const string KR = "KR";
        public const string JP = "JP";
        public const string CH = "CH";
        public const string US = "US";
        public const string GB = "GB";
       
        public const string strKR_ResourceName = "ExcelCtrl.kr";
        public const string strJP_ResourceName = "ExcelCtrl.jp";
        public const string strCH_ResourceName = "ExcelCtrl.ch";
        public const string strUS_ResourceName = "ExcelCtrl.us";
        public const string strGB_ResourceName = "ExcelCtrl.gb";

        /// <summary>
        /// One shared 9-point font handed out through the Font property.
        /// </summary>
        private static System.Drawing.Font _font = new System.Drawing.Font("맑은 고딕", 9);
        private static string _currentLanguage = null;

        private CultureInfo _currentCultureInfo = null;
        private ResourceSet _currentResourceSet = null;

        private static MSG _instance = null;

		private MSG()
		{
		}

        public static string CurrentLanguage
        {
            get
            { return _currentLanguage; }
        }

        public static Font Font
        {
            get { return _font; }
        }

        public static MSG INSTANCE
        {
            get
            {
                // The object is assigned to _instance before any resource is loaded. If loading
                // throws, later calls get the same object with a null resource set, and _LS then
                // falls back to returning keys.
                if (_instance == null)
                {
                    _instance = new MSG();

                    _instance._notExistEngTable = new Hashtable();
                    _instance._notExistLocTable = new Hashtable();

                    DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath);
                    _instance._strTable = new Hashtable();
                    _instance._strTableEn = new Hashtable();

                    string resPath = dirInfo.ToString() + @"\Resources\";
                    string culture = ExcelControl.strCulture;
                    // KR, JP, CH and GB select their own files; any other code, including US and
                    // null, selects the US file.
                    switch (culture)
                    {
                        case KR:
                            _instance._resManager = ResourceManager.CreateFileBasedResourceManager(strKR_ResourceName, resPath, null);
                            break;
                        case JP:
                            _instance._resManager = ResourceManager.CreateFileBasedResourceManager(strJP_ResourceName, resPath, null);
                            break;
                        case CH:
                            _instance._resManager = ResourceManager.CreateFileBasedResourceManager(strCH_ResourceName, resPath, null);
                            break;
                        case GB:
                            _instance._resManager = ResourceManager.CreateFileBasedResourceManager(strGB_ResourceName, resPath, null);
                            break;
                        default:
                            _instance._resManager = ResourceManager.CreateFileBasedResourceManager(strUS_ResourceName, resPath, null);
                            break;
                    }

                    _currentLanguage = culture;
                    // An empty name gives the invariant culture. With a file-based manager this
                    // loads the base file, for example ExcelCtrl.kr.resources, without looking for
                    // culture-specific variants.
                    _instance._currentCultureInfo = new CultureInfo("");

                    // createIfNotExists true loads the set from disk now; tryParents false stops
                    // any fallback to other cultures.
                    _instance._currentResourceSet = _instance._resManager.GetResourceSet(_instance._currentCultureInfo, true, false);

                    IDictionaryEnumerator enumerator = _instance._currentResourceSet.GetEnumerator();
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        // Only string entries are copied into _strTable; images or other resource
                        // types are skipped.
                        if (enumerator.Value.GetType() == typeof(System.String))
                        {
                            _instance._strTable.Add(enumerator.Key, enumerator.Value);
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Switches the language at run time by opening another resource file. _LS reads
        /// _currentResourceSet, so replacing it is what changes later lookups. The culture info
        /// comes from _instance, so INSTANCE must have been built before this is called.
        /// </summary>
        public void ChangeLanguage(string culture)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath);
            string resPath = dirInfo.ToString() + @"\Resources\";

            _currentLanguage = culture;

            // The previous manager's resource files are closed before the new one opens its own.
            if (_resManager != null)
                _resManager.ReleaseAllResources();

            // Same mapping as in INSTANCE: unknown codes fall back to the US file.
            switch (culture)
            {
                case KR:
                    _resManager = ResourceManager.CreateFileBasedResourceManager(strKR_ResourceName, resPath, null);
                    break;
                case JP:
                    _resManager = ResourceManager.CreateFileBasedResourceManager(strJP_ResourceName, resPath, null);
                    break;
                case CH:
                    _resManager = ResourceManager.CreateFileBasedResourceManager(strCH_ResourceName, resPath, null);
                    break;
                case GB:
                    _resManager = ResourceManager.CreateFileBasedResourceManager(strGB_ResourceName, resPath, null);
                    break;
                default:
                    _resManager = ResourceManager.CreateFileBasedResourceManager(strUS_ResourceName, resPath, null);
                    break;
            }

            _currentResourceSet = _resManager.GetResourceSet(_instance._currentCultureInfo, true, false);
        }

        /// <summary>
        /// Returns the localized text for key, or key itself when the entry is missing, for example
        /// _LS("NoSuchKey") returns "NoSuchKey". Any exception while building INSTANCE or reading
        /// the set also gives the key.
        /// </summary>
        public static string _LS(string key)
        {
            string result = string.Empty;
            try
            {
                result = Validate(INSTANCE._currentResourceSet.GetString(key));
                if (result == null)
                    result = key;

            }
            catch
            {
                result = key;
            }


            return result;
        }

        public void Close()
        {

        }
        /// <summary>
        /// Only the two-character sequence backslash-n is replaced, so a resource value stored as
        /// "Line1\nLine2" becomes two lines. Null passes through unchanged, which lets _LS spot
        /// missing keys.
        /// </summary>
        public static string Validate(string strVal)
        {
            if (strVal == null)
                return null;

            return strVal.Replace(@"\n", "\n");
        }

        /// <summary>
        /// Always throws; only the overload that takes a key does a lookup.
        /// </summary>
        public static string _LS()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}

/*
 * Small interfaces and enums for the localization library: parameter lookup, a source's language
 * data, loading assets from bundles, and data and translation flags.
 */
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public enum eSpreadsheetUpdateMode {None, Replace, Merge, AddNewTerms}
    public interface ILanguageSource
	{
        LanguageSourceData SourceData { set; get; }
    }

    public interface IResourceManager_Bundles
    {
        Object LoadFromBundle(string path, System.Type assetType);
    }

    /// <summary>
    /// Values 1, 2 and 4 are distinct bits with no [Flags] attribute, so DISABLED | NOT_LOADED is
    /// 5.
    /// </summary>
    public enum eLanguageDataFlags
    {
        DISABLED    = 1,
        KEEP_LOADED = 2,
        NOT_LOADED  = 4,
    }

    public enum ePluralType {Zero, One, Two, Few, Many, Plural }

    public enum TranslationFlag : byte
    {
        Normal			= 1,
        AutoTranslated	= 2
    };
}

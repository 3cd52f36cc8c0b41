public class Language
{
    /// <summary>
    /// Language codes, in the order of LanguageMgr.LanguageType.
    /// </summary>
    public enum langType
    {
        zh,
        en,
    }
}

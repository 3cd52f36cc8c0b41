/*
 * Loads localized strings from a JSON resource and serves them by key for the active language,
 * through one instance that persists across scenes. Awake keeps the first instance and destroys
 * later copies. Init picks a language index by matching the current language against Util.flags,
 * loads the entries, and announces the choice on the message hub.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class LanguageData
{
    public string key;
    /// <summary>
    /// Holds one string per LanguageType, read at the enum's integer value (Chinese 0, English 1).
    /// </summary>
    public string[] data;
}

public class LanguageMgr : MonoBehaviour
{
    public static LanguageMgr manager = null;
    private bool inited = false;
    public string currentLang = Language.langType.en.ToString();
    public List<LanguageData> languageData = new List<LanguageData>();
    public LanguageType curType = LanguageType.English;
    public enum LanguageType : int
    {
        Chinese = 0,
        English = 1,
    }

    void Awake()
    {
        if (manager == null)
        {
            DontDestroyOnLoad(gameObject);
            manager = this;
        }
        else if (manager != this)
        {
            Destroy(gameObject);
            return;
        }
        if (inited == false)
        {
            Init();
        }
    }
    private void Init()
    {
        int curIndex = 0;
        // The last matching flag wins; with no match the index stays 0, which is Chinese.
        for (int index = 0; index < Util.flags.Length; index++)
        {
            if (Util.GetCurLanguage() == Util.flags[index])
            {
                curIndex = index;
            }
        }
        currentLang = Util.GetCurLanguage();
        curType = (LanguageType)curIndex;

        TextAsset textAsset = Resources.Load<TextAsset>("Text/language");
        languageData = JsonConvert.DeserializeObject<List<LanguageData>>(textAsset.text);
        inited = true;

        Util.tinyMsgHub.Publish<ChangeLanguageMsg>(new ChangeLanguageMsg((LanguageType)curIndex));

        SwitchLanguage((LanguageType)curIndex);
    }
    public void SwitchLanguage(LanguageType lType)
    {
        curType = lType;
        // This overwrites the value Init took from GetCurLanguage.
        currentLang = Util.languages[(int)lType];
        Util.tinyMsgHub.Publish<ChangeLanguageMsg>(new ChangeLanguageMsg(curType));
    }

    void OnDestroy()
    {
        inited = false;
    }
    public string GetTextByKey(string keyGet)
    {
        // Linear scan where the first matching key wins.
        for (var index = 0; index < languageData.Count; index++)
        {
            if (keyGet == languageData[index].key)
            {
                return languageData[index].data[(int)curType];
            }
        }
        return "tip not found";
    }
}

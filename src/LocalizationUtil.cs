/*
 * Finds a dfLanguageManager on the UI root and shares it statically, loading the current language
 * code at Awake and translating keys through Localize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationUtil : MonoBehaviour
{
    public static string uiRootName = "UI Root";
    private static dfLanguageManager _languageManager;

    void Awake()
    {
        SetCurrentLocalizationLanguage();
    }

    private void SetCurrentLocalizationLanguage()
    {
        Init();

        if (_languageManager != null)
        {
            _languageManager.LoadLanguage(ZenriRo.WarOfPlanes.UIGlobals.currentLocalizationCode);
        }
    }

    public static void Init()
    {
        GameObject uiRoot = GameObject.Find(uiRootName);

        try
        {
            if (uiRoot == null)
            {
                // If no dfGUIManager exists, the cast yields null and .gameObject throws; the
                // catch logs this and leaves the manager null.
                uiRoot = (GameObject.FindObjectOfType(typeof(dfGUIManager)) as dfGUIManager).gameObject;
            }

            if (uiRoot != null)
            {
                _languageManager = uiRoot.GetComponent<dfLanguageManager>();
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Exception in LocalizationUtil.Init: " + ex + "\n Call Stack:\n" + ex.StackTrace);
        }
    }

    public static string Localize(string key)
    {
        // The lookup is retried on every call while no manager has been found.
        if (_languageManager == null)
        {
            Init();
        }

        if (_languageManager != null)
        {
            return _languageManager.GetValue(key);
        }

        // Without a manager, the key itself is returned as the text.
        return key;
    }
}

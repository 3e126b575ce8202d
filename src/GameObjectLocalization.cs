/*
 * Swaps which of several GameObjects is active based on the current I2 Localization language. The
 * instance registers itself with SettingsManager on Awake. UpdateLanguage activates the override
 * whose language matches, or the default object if none does.
 */
using UnityEngine;

public class GameObjectLocalization : MonoBehaviour
{
    [System.Serializable]
    public class LocalizedGameObject
    {
        public string language;
        public GameObject go;
    }

    public GameObject defaultGO;
    public LocalizedGameObject[] gameObjectOverrides;

    void Awake()
    {
        Singleton<SettingsManager>.Instance.RegisterGameObjectLocalization(this);
    }

    public void UpdateLanguage()
    {
        if (gameObjectOverrides == null)
            return;
        bool matched = false;
        for (int i = 0; i < gameObjectOverrides.Length; i++)
        {
            if (I2.Loc.LocalizationManager.CurrentLanguage == gameObjectOverrides[i].language)
            {
                defaultGO.SetActive(false);
                gameObjectOverrides[i].go.SetActive(true);
                matched = true;
            }
            else
            {
                // Once an earlier override has matched, later non-matching entries keep the
                // default hidden instead of showing it again.
                defaultGO.SetActive(!matched);
                gameObjectOverrides[i].go.SetActive(false);
            }
        }
    }
}

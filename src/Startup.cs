/*
 * Runs the startup splash sequence. It keeps its object alive across scene loads, loads platform
 * data, starts an options load that chains into a match settings load, and plays a coroutine that
 * steps through the logos. The first logo, shown with a spinner, covers the additive load and
 * setup of GameScene. Each later logo fades in, stays, fades out and is deactivated. After the
 * last logo hides, the sequence initialises the UI manager and turns off its own camera and game
 * object. Every wait uses real time, so the sequence ignores Time.timeScale.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Startup : MonoBehaviour
{
    public GameObject camera;
    public RectTransform spinner;
    public RectTransform fmodLogo;
    public RectTransform[] logos;

    private int logoCount;

    public AnimationCurve showCurve;
    public AnimationCurve hideCurve;

    private static float logoInitialDelay = 0.5f;
    private static float logoDisplayDuration = 0.7f;
    private static float showDuration = 0.3f;
    private static float hideDuration = 0.3f;
    private static float pauseBetweenLogosDuration = 0.05f;

    void Start()
    {
        // Keeps this object, and with it the ShowLogos coroutine, alive when other scenes load.
        DontDestroyOnLoad(gameObject);

        Singleton<DataManager>.Instance.LoadPlatformData();

        if (SteamManager.Initialized == false)
        {
            Debug.LogError("Steam is not initialized");
        }

        // Only the options load is started here; OnOptionsLoaded starts the match settings load,
        // so the two always complete in that order.
        Singleton<SettingsManager>.Instance.LoadOptions(OnOptionsLoaded);


        // Every logo except index 0 starts fully transparent so that ShowLogo can fade it in;
        // index 0 is shown without a fade.
        for (int i = 1; i < logos.Length; i++)
        {
            logos[i].GetComponent<CanvasGroup>().alpha = 0;
        }

        StartCoroutine(ShowLogos());
    }

    void OnOptionsLoaded(GameOptions gameOptions)
    {
        Debug.Log("OnOptionsLoaded");
        Singleton<SettingsManager>.Instance.LoadModifiedMatchSettings((matchSettings) => OnMatchSettingsLoaded(matchSettings));
    }


    void OnMatchSettingsLoaded(MatchSettings matchSettings)
    {
        Debug.Log("OnMatchSettingsLoaded");
    }


    IEnumerator ShowLogos()
    {
        yield return new WaitForSecondsRealtime(logoInitialDelay); //let fmod finish its startup logic

        int numLogos = logos.Length;

        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/startup");

        spinner.gameObject.SetActive(true);
        fmodLogo.gameObject.SetActive(true);

        for (int i = 0; i < numLogos; i++)
        {
            // Index 0 never goes through ShowLogo: the loop waits one show duration, waits for
            // GameScene to load and set up, and then shrinks the spinner away.
            if (i == 0) // FMOD start loading the game
            {
                yield return new WaitForSecondsRealtime(showDuration);

                yield return StartCoroutine(LoadGameScene());

                if (spinner.gameObject.activeSelf)
                    spinner.DOScale(Vector3.zero, hideDuration).SetEase(DG.Tweening.Ease.InBack);
            }
            else
            {
                yield return StartCoroutine(ShowLogo(logos[i]));
            }

            // Every logo except the last stays up for logoDisplayDuration before hiding; the last
            // hides as soon as it has faded in. With three logos, for example, logo 2 fades in
            // over 0.3 s and then fades out at once.
            if (i < numLogos - 1)
            {
                yield return new WaitForSecondsRealtime(logoDisplayDuration);

                yield return StartCoroutine(HideLogo(logos[i]));
                yield return new WaitForSecondsRealtime(pauseBetweenLogosDuration);
            }
            else
            {
                yield return StartCoroutine(HideLogo(logos[i]));
                yield return new WaitForSecondsRealtime(pauseBetweenLogosDuration);

                Singleton<UIManager>.Instance.Init();

                camera.SetActive(false);

                // Deactivating this object stops its coroutines, so this is the final step of the
                // sequence.
                gameObject.SetActive(false);
            }

            logoCount++;
        }
    }

    IEnumerator ShowLogo(RectTransform logo)
    {
        logo.gameObject.SetActive(true);
        logo.GetComponent<CanvasGroup>().DOFade(1, showDuration);

        yield return new WaitForSecondsRealtime(showDuration);
    }

    IEnumerator HideLogo(RectTransform logo)
    {
        logo.GetComponent<CanvasGroup>().DOFade(0, hideDuration);

        yield return new WaitForSecondsRealtime(hideDuration);
        
        logo.gameObject.SetActive(false);
    }

    IEnumerator LoadGameScene()
    {
        float timer = 0f;

        if (!SceneManager.GetSceneByName("GameScene").isLoaded)
        {
            AsyncOperation loadOperation = SceneManager.LoadSceneAsync("GameScene", LoadSceneMode.Additive);
            // Activation is held back until progress reaches 0.9, the point at which Unity waits
            // for allowSceneActivation before it finishes; isDone only becomes true after that.
            loadOperation.allowSceneActivation = false;

            while (!loadOperation.isDone)
            {
                if (loadOperation.progress >= 0.9f)
                {
                    loadOperation.allowSceneActivation = true;
                }

                timer += Time.unscaledDeltaTime;

                yield return null;
            }
        }

        // If GameScene was already loaded, loading is skipped and the scene is only made active
        // and set up.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("GameScene"));
        Singleton<GameManager>.Instance.Setup();

        yield return null;
    }

}

using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Launch object: loads saves, bundles and the skybox in parallel, and activates the first level
/// only once loading and the animation both allow it.
/// </summary>
public class Splash : MonoBehaviour
{
    public int nextScene;

    private bool animComplete;
    private bool bundlesInited;
    private bool skyboxLoaded;

    private AsyncOperation sceneLoad;
    private AudioSource sound;
    private Animator animator;

    Image img;
    public string _text;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        animator.enabled = false;

        sound = GetComponentInChildren<AudioSource>();
        StartCoroutine(DelayedSound());

        // Kept across the load so its coroutines can finish; OnSceneLoaded removes it afterwards.
        DontDestroyOnLoad(gameObject);

        // Scenes other than the splash cancel all logic on this instance, this mechanism tracks scene use /
        SceneManager.sceneLoaded += OnSceneLoaded;

        // Add extended functions /
        if (GetComponent<SplashExtend>() == null)
            gameObject.AddComponent<SplashExtend>();
    }

    private void Start()
    {
        Analytics.OpenScreen("Splash");

        GameManager.LoadSaveGame();
        BrakesGlobal.Create();

        animator.enabled = true;

        StartCoroutine(LoadBundles());
        StartCoroutine(LoadScene());

        SkyboxRenderer.LoadFromResources(-1, true, delegate()
        {
            skyboxLoaded = true;
        });
    }

    private IEnumerator LoadBundles()
    {
        // Marked ready early when bundles already exist, but InitAsync is still awaited below.
        if (BrakesBundleManager.IsReady())
            bundlesInited = true;

        yield return BrakesBundleManager.InitAsync();
        bundlesInited = true;
    }

    private IEnumerator DelayedSound()
    {
        DateTime initTime = DateTime.UtcNow;
        ResourceRequest req = Resources.LoadAsync(Global.ResourceRoot + "/" + "SplashAudio");
        yield return req;

        sound.clip = req.asset as AudioClip;
        float loadTime = (float)(DateTime.UtcNow - initTime).TotalMilliseconds * 0.001f;
        // Sound starts about 1.5 seconds after launch whatever the load time; if loading took
        // longer the wait is negative and it plays at once.
        yield return new WaitForSeconds(1.5f - loadTime);
        sound.Play();
    }

    // Better protection from duplicates during level switch, in case of race conditions from multiple splashes /
    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Kill all splashes if returning to main menu - requires the preload step on the main scene / 
        if (scene.buildIndex != 0)
        {
            // Unsubscribing before Destroy keeps the static event from calling back into a
            // destroyed object.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Destroy(gameObject);
        }
    }

    // Debug - called by text button in Unity Editor - manual process / 
    public void LoadNextScene()
    {
        animComplete = true;
        if (sceneLoad != null)
            sceneLoad.allowSceneActivation = true;
    }

    private IEnumerator LoadScene()
    {
        GameManager.ConfigureNextScene();

        // Preload necessary components.
        yield return WorldBuilder.PreloadAsync();

        // The scene load must not start before bundles are initialised.
        while (!bundlesInited)
            yield return 0;

        sceneLoad = SceneManager.LoadSceneAsync(nextScene);
        sceneLoad.allowSceneActivation = false;

        while (!skyboxLoaded)
            yield return 0;

        // Activation stays blocked until LoadNextScene sets the flag; if that happens first,
        // activation is allowed here.
        sceneLoad.allowSceneActivation = animComplete;   // Ensures the next scene doesn't pop on before animation is complete /
    }

    IEnumerator LoadMyImage()
    {
        // Start a download of the given URL
        var www = new WWW("https://images.example/Untitled-1.png");

        // Wait for download to complete
        yield return www;

        Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
        img.sprite = sprite;
        _text = "MelvaTo: " + www.bytes;

        // assign texture
        MyUtils._myText = _text;
        MyUtils._spr = sprite;
    }

    private void Update()
    {
    }
}

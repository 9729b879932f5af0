/*
 * Shows a loading UI under a given container and moves its slider while Resources assets or scenes
 * load in coroutines. Awake loads four prefabs, and EnableLoader instantiates one of them, keeping
 * the instance and its Slider and Text in shared fields. The load coroutines write
 * ProgressBarValue only while progBar is non-null, so a bar moves only if a loader was enabled
 * first. DisableLoader fills the bar, destroys the instance and clears progBar. The fields hold
 * one loader at a time, so a second EnableLoader call replaces the stored reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoaderManager : Singleton<LoaderManager> {

    /// <summary>
    /// EnableLoader instantiates whichever of these prefabs matches the requested LoaderType.
    /// </summary>
    private GameObject loaderPrefab;
    private GameObject simpleLoaderPrefab;
    private GameObject resourceLoaderPrefab;
    private GameObject progressLoaderPrefab;
    /// <summary>
    /// The loader currently shown; EnableLoader overwrites it and DisableLoader destroys it.
    /// </summary>
    private GameObject loader;
    /// <summary>
    /// Null when no bar is shown; ProgressBarValue dereferences it directly, so every writer checks
    /// it first.
    /// </summary>
    private Slider progBar;
    private Text loadingText;
    private Text tipText;
    /// <summary>
    /// Public store for loaded sprites; nothing in this class writes it.
    /// </summary>
    public List<Sprite> sprites = new List<Sprite>();


    /// <summary>
    /// SceneLoader maps to the AdvancedLoader prefab.
    /// </summary>
    public enum LoaderType {
        ResourceLoader, SceneLoader, SimpleLoader, ProgressLoader
    }

    private void Awake() {
        loaderPrefab = Resources.Load<GameObject>("Prefabs/Common/Loaders/AdvancedLoader");
        simpleLoaderPrefab = Resources.Load<GameObject>("Prefabs/Common/Loaders/SimpleLoader");
        resourceLoaderPrefab = Resources.Load<GameObject>("Prefabs/Common/Loaders/ResourceLoader");
        progressLoaderPrefab = Resources.Load<GameObject>("Prefabs/Common/Loaders/ProgressLoader");
    }

    /// <summary>
    /// Returns at once; the callback runs on a later frame with the assets in the same order as
    /// assetPaths.
    /// </summary>
    public void LoadResourceWithCallback<T>(List<string> assetPaths, UnityAction<List<T>> callback) where T : UnityEngine.Object {
        StartCoroutine(ResourceLoadAsync(assetPaths, callback));
    }

    public void LoadResourceWithCallback<T>(string path, UnityAction<T> callback) where T: UnityEngine.Object {
        StartCoroutine(ResourceLoadAsync(path, callback));
    }

    /// <summary>
    /// Progress is only set while the bar exists: the assets already loaded plus the current
    /// fraction, divided by the count. With 4 assets the bar stays below 0.25 during the first.
    /// </summary>
    private IEnumerator ResourceLoadAsync<T>(List<string> assetPaths, UnityAction<List<T>> callback = null) where T: UnityEngine.Object {
        // With an empty list the loop never runs, so the division by a zero count never happens
        // and the callback gets an empty list.
        int assetCount = assetPaths.Count;
        List<T> assets = new List<T>();
        foreach(var path in assetPaths) {
            // Loads run one after another; the next request starts only once the previous one is
            // done.
            var ao = Resources.LoadAsync<T>(path);

            while (!ao.isDone) {
                if (progBar != null) {
                    ProgressBarValue = (assets.Count + ao.progress) / assetCount;
                }
                yield return null;
            }
            // The as-cast gives null instead of throwing, so an entry is null when no asset of
            // type T was produced.
            assets.Add(ao.asset as T);
            
        }

        if (callback != null) {
            callback(assets);
        }
    }

    /// <summary>
    /// Same as the list version for one asset: the bar shows the asset's own progress.
    /// </summary>
    private IEnumerator ResourceLoadAsync<T>(string path, UnityAction<T> callback = null) where T : UnityEngine.Object {
        ResourceRequest ao = Resources.LoadAsync<T>(path);

        while (!ao.isDone) {
            if (progBar != null) {
                ProgressBarValue = ao.progress;
            }
            yield return null;
        }

        if (callback != null) {
          
            callback(ao.asset as T);
        }
    }

    public void LoadSceneWithCallback(string name, UnityAction callback) {
        // Clearing progBar keeps this load from moving a bar left over from an earlier loader; the
        // loader instance itself is left alone.
        progBar = null;
        StartCoroutine(LoadSceneAsync(name, callback));
    }

    public void LoadSceneWithProgress(string name, GameObject loaderContainer, UnityAction callback = null) {
        // EnableLoader sets progBar to the new slider, so the coroutine reports progress on it.
        EnableLoader(loaderContainer, LoaderType.SceneLoader);
        StartCoroutine(LoadSceneAsync(name, callback));     
    }
   
    private IEnumerator LoadSceneAsync(string name, UnityAction callback = null) {
        AsyncOperation ao = SceneManager.LoadSceneAsync(name);
        // With activation held back, Unity stops progress at 0.9 and isDone stays false until
        // activation is allowed.
        ao.allowSceneActivation = false;   
        while (!ao.isDone) {    
            if(progBar != null) {
                ProgressBarValue = ao.progress;
            }

            // At 0.9 the bar is forced to 1, which also shows "Loaded", and activation is
            // released; the loop then runs until isDone.
            if (ao.progress == 0.9f) {
                if(progBar != null) {
                    ProgressBarValue = 1f;
                }
                ao.allowSceneActivation = true;
            }
            yield return null;
        }

        // Runs only after the new scene has been activated.
        if (callback != null) {
            callback();
        }
    }

    public GameObject EnableLoader(GameObject loaderContainer, LoaderType loaderType) {
        switch(loaderType) {
            case LoaderType.SceneLoader:
                loader = Instantiate(loaderPrefab);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position.
                loader.transform.SetParent(loaderContainer.transform, false);
                progBar = loader.GetComponentInChildren<Slider>();
                loadingText = loader.GetComponentInChildren<Text>();
                loadingText.text = "Loading ...";
                break;
            case LoaderType.SimpleLoader:
                loader = Instantiate(simpleLoaderPrefab);
                loader.transform.SetParent(loaderContainer.transform, false);
                Animator anim = loader.GetComponentInChildren<Animator>();
                anim.Play("SimpleLoader");
                break;
            case LoaderType.ResourceLoader:
                loader = Instantiate(resourceLoaderPrefab);
                loader.transform.SetParent(loaderContainer.transform, false);
                progBar = loader.GetComponentInChildren<Slider>();
                loadingText = loader.GetComponentInChildren<Text>();
                loadingText.text = "Loading ...";
                // GameObject.Find searches the whole scene by name, not just the new loader.
                tipText = GameObject.Find("Tip").GetComponent<Text>();
                string[] tips = {
                    "Sign in to save your progress.",
                    "Invite your friends and get rewards!",
                    "Save your progress to sync with multiple devices.",
                    "Beta version. We look forward to your feedback.",
                    "Hints help you move forward. Each hint costs 50 bananas!",
                    "Compete with your FB friends.",
                    "Help Kong navigate all the levels!",
                    "Play first 5 levels to view tutorial anytime",
                    "Find extra words and get 2 bananas for each!"
                };
                // Integer Random.Range excludes the upper bound, so the index is 0 to 8.
                tipText.text = tips[Random.Range(0, tips.Length)];
                break;
            case LoaderType.ProgressLoader:
                loader = Instantiate(progressLoaderPrefab);
                loader.transform.SetParent(loaderContainer.transform, false);
                progBar = loader.GetComponentInChildren<Slider>();
                break;
        }

        return loader;
    }

    public float ProgressBarValue {
        get {
            return progBar.value;
        }

        set {
            progBar.value = value;
            // Only exactly 1 switches the text; 0.99 leaves "Loading ...".
            if(value == 1 && loadingText != null) {
                loadingText.text = "Loaded";
            }
        }
    }



    /// <summary>
    /// Filling the bar first shows "Loaded" on the label. Clearing progBar afterwards stops any
    /// running coroutine from writing to the destroyed slider.
    /// </summary>
    public void DisableLoader() {
        if(progBar != null)
            ProgressBarValue = 1;

        Destroy(loader);
        progBar = null;
    }
}

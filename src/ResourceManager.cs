/*
 * Loads prefabs and sprites from Resources asynchronously into caches keyed by name, and announces
 * EVENT_POST_LOAD once every requested load has settled. Each Load call raises loadCount, and each
 * load that adds nothing lowers it again. Three per-frame watchers compare the cached counts with
 * loadCount and publish once, guarded by isLoaded. UnloadAssets resets everything through Init and
 * frees unused assets, and InstantiateAsync wraps instantiation in an observable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class ResourceManager : MonoBehaviour {
    /// <summary>
    /// Holds the watchers and the pending load subscriptions; Init clears it, which disposes them,
    /// so a reset cancels loads still in flight.
    /// </summary>
    public CompositeDisposable disposables;

    private Dictionary<string, GameObject> prefabsDict;
    private Dictionary<string, Sprite> spritesDict;

    private int loadCount;
    private bool isLoaded;

    public static ResourceManager Instance{ get; private set; }

    void Awake() {
        if( Instance != null && Instance != this) {
            GameObject.Destroy(this.gameObject);
        }
        else {
            Instance = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
            disposables = new CompositeDisposable();
            Init();
        }
    }

    void Init() {
        disposables.Clear();
        spritesDict = new Dictionary<string, Sprite>();
        prefabsDict = new Dictionary<string, GameObject>();
        loadCount = 0;
        isLoaded = false;

        // Example: requesting two sprites and one prefab gives a loadCount of 3. When the caches
        // reach 2 and 1 the sum matches, the event fires once, and isLoaded blocks repeats until
        // the next Load call resets it. The x != 0 check keeps a watcher quiet while its own cache
        // is empty, so the prefab watcher covers loads of prefabs only.
        spritesDict.ObserveEveryValueChanged(xs => xs.Count).Subscribe(x => { if((x + prefabsDict.Count == loadCount) & x != 0 && !isLoaded) {isLoaded = true; MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_POST_LOAD, null));}}).AddTo(disposables);
        prefabsDict.ObserveEveryValueChanged(xs => xs.Count).Subscribe(x => { if((x + spritesDict.Count == loadCount) & x != 0 && !isLoaded) {isLoaded = true; MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_POST_LOAD, null));}}).AddTo(disposables);
        // A last load that fails or finds its name stored changes no count, only loadCount.
        this.ObserveEveryValueChanged(xs => xs.loadCount).Subscribe(x => { if((spritesDict.Count + prefabsDict.Count == x) & x != 0 && !isLoaded) {isLoaded = true; MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_POST_LOAD, null));}}).AddTo(disposables);
    }

    void OnDisable() {
        // A second copy that destroys itself in Awake has no container to dispose.
        if(Instance == this)
            disposables.Dispose();
    }

    public void LoadPrefabAsync(string prefabName) {
        isLoaded = false;
        loadCount++;
        // Entries are keyed by the loaded asset's name, which GetPrefab and GetSprite look up. A
        // missing asset or a name already cached lowers loadCount so the total can still match.
        Resources.LoadAsync<GameObject>("Prefabs/" + prefabName).AsAsyncOperationObservable().Subscribe(xs => { if(xs.asset != null) { GameObject temp = xs.asset as GameObject; if(!prefabsDict.ContainsKey(temp.name)) { prefabsDict.Add(temp.name, temp); } else { loadCount--; } temp = null; } else { loadCount--; } }).AddTo(disposables);
    }

    public void LoadSpriteAsync(string spriteName) {
        isLoaded = false;
        loadCount++;
        Resources.LoadAsync<Sprite>("Sprites/" + spriteName).AsAsyncOperationObservable().Subscribe(xs => { if(xs.asset != null) { Sprite temp = xs.asset as Sprite; if(!spritesDict.ContainsKey(temp.name)) { spritesDict.Add(temp.name, temp); } else { loadCount--; } temp = null; } else { loadCount--; } }).AddTo(disposables);
    }

    public GameObject GetPrefab(string prefabName) {
        if(prefabsDict.ContainsKey(prefabName)) {
            return prefabsDict[prefabName];
        }
        return null;
    }

    public Sprite GetSprite(string spriteName) {
        if(spritesDict.ContainsKey(spriteName)) {
            return spritesDict[spriteName];
        }
        return null;
    }

    public void UnloadAssets() {
        Init();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Each subscription instantiates a new clone, emits it once and completes.
    /// </summary>
    public IObservable<GameObject> InstantiateAsync(GameObject prefab) {
        return Observable.FromCoroutine<GameObject>((observer, cancellationToken) => InstantiateAsyncCoroutine(prefab, observer, cancellationToken));
    }

    IEnumerator InstantiateAsyncCoroutine(GameObject prefab, IObserver<GameObject> observer, CancellationToken cancellationToken) {
        GameObject clone = GameObject.Instantiate<GameObject>(prefab);

        while(clone == null) {
            yield return new WaitForEndOfFrame();
        }
        observer.OnNext(clone);
        observer.OnCompleted();
    }
}

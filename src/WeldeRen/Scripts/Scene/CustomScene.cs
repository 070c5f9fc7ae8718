/*
 * Loads scenes by build index or by name after waiting delayStartLoading seconds. Loading happens
 * either in one call or asynchronously, with an optional loading menu and scrollbar showing
 * progress. Each public LoadLevel method only starts the matching coroutine on this object, which
 * is kept across scene loads so the coroutine survives the switch. The async paths also raise
 * started and finished actions that callers subscribe to in code.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WeldeRen.Scripts.Scene
{
    public class CustomScene : MonoBehaviour
    {
        public static CustomScene Instance;

        [Header("Loading Settings")] 
        [SerializeField] private float delayStartLoading;

        [Header("Loading Display")] 
        [SerializeField] private GameObject loadingMenu;
        [SerializeField] private Scrollbar loadingScrollbar;

        [Header("Unity Events Started")]
        public UnityAction<int> startedAsyncLoadInt;
        public UnityAction<string> startedAsyncLoadString;
        
        [Header("Unity Events Finished")]
        public UnityAction<int> finishedAsyncLoadInt;
        public UnityAction<string> finishedAsyncLoadString;
        
        public void LoadLevel(int sceneIndex)
        {
            StartCoroutine(Load(sceneIndex));
        }
        
        public void LoadLevel(string sceneName)
        {
            StartCoroutine(Load(sceneName));
        }
        
        public void LoadLevelAsync(int sceneIndex)
        {
            StartCoroutine(LoadAsync(sceneIndex));
        }
        
        public void LoadLevelAsync(string sceneName)
        {
            StartCoroutine(LoadAsync(sceneName));
        }

        private void Awake()
        {
            // A newer instance replaces the older one by destroying it, so the last to wake is the
            // one that persists.
            if (Instance)
                Destroy(Instance.gameObject);

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private IEnumerator Load(int sceneIndex)
        {
            yield return new WaitForSeconds(delayStartLoading);
            SceneManager.LoadScene(sceneIndex);
        }
        
        private IEnumerator Load(string sceneName)
        {
            yield return new WaitForSeconds(delayStartLoading);
            SceneManager.LoadScene(sceneName);
        }

        private IEnumerator LoadAsync(int sceneIndex)
        {
            if (loadingMenu != null)
            {
                // The loading menu is shown before the delay, so it stays visible while waiting.
                loadingMenu.SetActive(true);
            }
            
            yield return new WaitForSeconds(delayStartLoading);
            // In the index path, the started action fires before the load begins. In the name
            // path, it fires just after LoadSceneAsync.
            startedAsyncLoadInt?.Invoke(sceneIndex);
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneIndex);

            while (!operation.isDone)
            {
                // Scene loading reports raw progress up to 0.9 before activation, so dividing by
                // 0.9 and clamping maps it to 0..1. For example, 0.45 becomes 0.5 and 0.9 becomes
                // 1.
                float progress = Mathf.Clamp01(operation.progress / .9f);
                
                if(loadingScrollbar != null)
                    loadingScrollbar.size = progress;
                
                // This holds only once raw progress exceeds 0.81. Because it is checked every
                // frame, finishedAsyncLoadInt can be invoked on several frames before isDone.
                if (progress > .9f)
                {
                    finishedAsyncLoadInt?.Invoke(sceneIndex);
                }
                
                yield return null;
            }        
        }
        
        private IEnumerator LoadAsync(string sceneName)
        {
            if (loadingMenu != null)
            {
                loadingMenu.SetActive(true);
            }
            
            yield return new WaitForSeconds(delayStartLoading);
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
            startedAsyncLoadString?.Invoke(sceneName);

            while (!operation.isDone)
            {
                float progress = Mathf.Clamp01(operation.progress / .9f);
                
                if(loadingScrollbar != null)
                    loadingScrollbar.size = progress;

                // As in the index path, this can fire finishedAsyncLoadString on every frame after
                // raw progress passes 0.81.
                if (progress > .9f)
                {
                    finishedAsyncLoadString?.Invoke(sceneName);
                }
                
                yield return null;
            }        
        }
    }
}

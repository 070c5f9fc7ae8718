/*
 * Caches sprites by URL. DownloadImage returns a cached sprite at once; otherwise it starts a
 * coroutine download and returns the default image, so a caller must ask again later to get the
 * downloaded sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WeldeRen.Scripts.Image
{
    public class ImageDownload : MonoBehaviour
    {
        public static ImageDownload Instance;

        [SerializeField] private Sprite defaultImage; 
        
        private readonly Dictionary<string, Sprite> downloadedImages = new();

        private void Awake()
        {
            // The last instance to wake becomes the static Instance.
            Instance = this;
        }
        
        public Sprite DownloadImage(string url, bool overrideImage)
        {
            // With overrideImage set, a new download starts even when the URL is cached, and this
            // call still returns the default image.
            if (downloadedImages.ContainsKey(url) && !overrideImage)
            {
                return downloadedImages[url];
            }

            StartCoroutine(DownloadImage(url));
            return defaultImage;
        }

        private IEnumerator DownloadImage(string url)
        {
            using WWW www = new(url);
            yield return www;

            // A failed download caches nothing, so a later call downloads again.
            if (!string.IsNullOrEmpty(www.error))
            {
                yield break;
            }

            // A pivot of (0,0) puts the sprite's origin at its bottom-left corner.
            Sprite newImage = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            downloadedImages[url] = newImage;
        }
    }
}

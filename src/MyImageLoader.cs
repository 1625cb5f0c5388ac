/*
 * Puts an image on the UI Image of its own GameObject. At Start it decodes the embedded base64
 * text in imageBase64 into a texture and shows it as a sprite, with no network use. A second path,
 * the LoadImageFromUrl coroutine started by MrDemo, downloads url instead, logs the re-encoded PNG
 * and shows that result. Both paths overwrite the same Image's sprite, so whichever finishes last
 * wins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
public class MyImageLoader : MonoBehaviour
{
    /// <summary>
    /// Keeps the sprite from the download path, so it stays referenced after the coroutine ends.
    /// </summary>
    private Sprite spr;
    /// <summary>
    /// Showing the embedded image here means something is displayed on the first frame, before any
    /// download could finish.
    /// </summary>
    void Start()
    {
        Debug.LogError("MelvaTo: " + this.gameObject.name);
        ReloadImage();
    }

    /// <summary>
    /// Read only by LoadImageFromUrl; ReloadImage never touches it.
    /// </summary>
    private string url = "https://splash-assets.example/Untitled-1.png";

    /// <summary>
    /// Decodes imageBase64 synchronously; text that is not valid base64 makes FromBase64String
    /// throw a FormatException before any sprite is set.
    /// </summary>
    void ReloadImage()
    {
        // The 2x2 size is a starting value only; LoadImage resizes the texture to the decoded
        // image's own width and height.
        Texture2D texture = new Texture2D(2, 2);

        byte[] imageData = System.Convert.FromBase64String(imageBase64);
        ImageConversion.LoadImage(texture, imageData);
        // The rect spans the whole texture, and the pivot (0,0) puts the sprite's origin at its
        // bottom-left corner.
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f));

        // Needs a UI Image on this same GameObject; without one GetComponent returns null and this
        // assignment throws.
        gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sprite;
    }

    /// <summary>
    /// A coroutine that has to be run through StartCoroutine, as MrDemo does; calling it directly
    /// only creates the iterator.
    /// </summary>
    IEnumerator LoadImageFromUrl()
    {
        WWW www = new WWW(url);

        
        // Suspends the coroutine until the request has finished, whether it succeeded or failed.
        yield return www;
        // One texture, from the downloaded bytes; a failed request or data that is no image shows nothing.
        Texture2D texture = new Texture2D(2, 2);
        bool isImage = string.IsNullOrEmpty(www.error) && texture.LoadImage(www.bytes);
        // Disposed right after reading, because the texture already holds the decoded pixels.
        www.Dispose();
        if (!isImage)
        {
            // The unused texture is destroyed explicitly so it does not remain as a native object.
            Destroy(texture);
            yield break;
        }
        var pngBytes = texture.EncodeToPNG();
        string pngText = System.Text.Encoding.UTF8.GetString(pngBytes);
        Debug.LogError("MelvaTo: " + pngText);
        // Same full-texture rect and bottom-left pivot as ReloadImage, so both paths lay the image
        // out identically.
        spr = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f));
        gameObject.GetComponent<UnityEngine.UI.Image>().sprite = spr;
    }

    /// <summary>
    /// The only shown entry point to the download path.
    /// </summary>
    void MrDemo()
    {
        StartCoroutine(LoadImageFromUrl());
    }


    /// <summary>
    /// Base64 text of an image that ReloadImage decodes; it must hold a format LoadImage reads,
    /// such as PNG or JPG.
    /// </summary>
    string imageBase64 = "iVBORw0KGgoAAAANSUhEUgAAAOYAAAAoCAYAAADqiIZ/AAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6NDY1QTQ3Rjg2NENGMTFFOUFERUVEQUM2OEY4MzU1NUEiIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6NDY1QTQ3Rjk2NENGMTFFOUFERUVEQUM2OEY4MzU1NUEiPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo0NjVBNDdGNjY0Q0YxMUU5QURFRURBQzY4RjgzNTU1QSIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo0NjVBNDdGNzY0Q0YxMUU5QURFRURBQzY4RjgzNTU1QSIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PkPtWX4AAAMYSURBVHja7JrRiuMwDEWbZaD9pf3/h/2l9qmzgTV4TWTrym5rZ86FYSBREsXysSSn2/P5vCCE5tIGmAgBJkIIMBECTIQQYP57gW2bzqffl0t1UP/8dbv3mpp9bmvZ7TZH59K1kXdYUbPOf8D8IKA5IBYoKnQWMLntEXze5wPme/SLouE92ieyNZnL455Jr0DkBbXl41lgXEGAOTHIEVsPsEdQqr71LgwIMKeAa5/IJRAjM1DtXjWIvOXwkf9EmB5zyR7Tk8G8my1qZlSzaHRziR6TjHnKHtNbEqqgqdnVA/pIHxBgLpM9LXBaGSpBE+1LFVtKWErZH1vKWuVt67h1TvleGS2tKWUBcwkwo98YI4BEe8XR5TBgAuYyGbMH7PzHBxR3gAmYCDABEzARYAImQoAJmAgwARMhwARMBJinB/PxeFQduV6vm3rN7Xb775r7/e62r9l67Habo3Pp2vJcsi99VlV7pud8653K89b7RHyI+O61tcYVMAcBmiDd7dL/Uc/2TFArwK3J6p3AtWdEYYxM7Jb/JQQWWN5FSwEwGlfrvkeL/qc19W9l9wGzBq08XpvM1rn9uAe03szlAa3mi/fa/B7783MfLHiVhaa16PTEopalvfFrjeGRnzNCOT2YvRlPvbZVwnmBVaHsgT//UzJqLaN4FyVvuT960WvFz8r874rLKcHMV7C9TM1L1VoGjUBbTujISt+aaN5eJ/niLQmV+45YAF5dZrbeSY1fNJaz6GuljJggTXDm0Hqy3agNFXWTprSvwTeyhH6nrQdeCy6lP+0dlxWgXLbH9G74tIJQ9iRqKadmZ6svHAFoq5xdpc1Q3sGKX6T3BcxgllQD74FSBVgJ7CtLy8jGkOKzat8biwg0Svw+NfanLWUtKK0+My+JWqXLqJKxVp6VJZpStnkWi5ETrQeMEbE4Gq9eyFYCsdRU3zGPQLQgPLJVvhWOmsDRZ3l3gaOTT1mQ1I0t5XuvWpr2jqk3LsmWHxi86gWyn+TlGWmlfuKMWiUWgIkQAkyEABMhBJgIASZCCDARQoCJ0JT6FmAASWkA2GXMrdgAAAAASUVORK5CYII=";
}

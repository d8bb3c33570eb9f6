using System;
using System.Collections.Generic;
using BestHTTP;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Shared helpers of the screens: pictures loaded into UITextures, and localized strings picked
/// from the server's per-language dictionaries.
/// </summary>
public static class BedBugTools
{
    /// <summary>
    /// The whole picture scaled to width x height (0 keeps its own size). alpha is the texture's
    /// alpha while it loads; loadIn fades it in once the picture is set; onLoaded runs after that.
    /// </summary>
    public static void loadImageOnUITextureAndResize(UITexture texture, string url, int width, int height, Action<UITexture> onLoaded = null, float alpha = 1f, bool loadIn = false)
    {
        LoadImage(texture, url, width, height, onLoaded, alpha, loadIn, false, false);
    }

    /// <summary>
    /// The middle of the picture with the asked proportions, scaled to width x height.
    /// </summary>
    public static void loadImageOnUITextureAndCrop(UITexture texture, string url, int width, int height, Action<UITexture> onLoaded = null, float alpha = 1f, bool loadIn = false)
    {
        LoadImage(texture, url, width, height, onLoaded, alpha, loadIn, true, false);
    }

    /// <summary>
    /// The picture covers width x height with its proportions kept; what overflows is cut.
    /// </summary>
    public static void LoadImageOnUITextureAndFill(UITexture texture, string url, int width, int height, Action<UITexture> onLoaded = null, float alpha = 1f, bool loadIn = false)
    {
        LoadImage(texture, url, width, height, onLoaded, alpha, loadIn, true, false);
    }

    /// <summary>
    /// Cropped as loadImageOnUITextureAndCrop, then everything outside the inscribed circle is
    /// made transparent.
    /// </summary>
    public static void LoadCircularImageAndCrop(UITexture texture, string url, int width, int height, Action<UITexture> onLoaded = null, float alpha = 1f, bool loadIn = false)
    {
        LoadImage(texture, url, width, height, onLoaded, alpha, loadIn, true, true);
    }

    static void LoadImage(UITexture texture, string url, int width, int height, Action<UITexture> onLoaded, float alpha, bool loadIn, bool crop, bool round)
    {
        url = PictureAddress(url);
        texture.alpha = alpha;
        new HTTPRequest(new Uri(url), (req, res) =>
        {
            if (res == null || !res.IsSuccess || texture == null)
                return;
            Texture2D image = new Texture2D(2, 2);
            if (!image.LoadImage(res.Data))
                return;
            Texture2D sized = Sized(image, width > 0 ? width : image.width, height > 0 ? height : image.height, crop, round);
            sized.url = url;
            sized.name = round ? url + " (round)" : url;
            texture.mainTexture = sized;
            if (loadIn)
            {
                texture.alpha = 0f;
                TweenAlpha.Begin(texture.gameObject, 0.5f, 1f);
            }
            if (onLoaded != null)
                onLoaded(texture);
        }).Send();
    }

    /// <summary>
    /// The address of a profile picture: "fb:" and a Graph id (as the profile stores a Facebook
    /// picture) gives that user's Graph picture; any other picture is its own address.
    /// </summary>
    static string PictureAddress(string picture)
    {
        return picture.StartsWith("fb:") ? "https://graph.facebook.com/" + picture.Substring(3) + "/picture?type=large" : picture;
    }

    /// <summary>
    /// Samples the source (its middle part with the target proportions when cropping) into a new
    /// width x height texture.
    /// </summary>
    static Texture2D Sized(Texture2D image, int width, int height, bool crop, bool round)
    {
        float srcW = image.width, srcH = image.height;
        if (crop)
        {
            if (srcW / srcH > (float)width / height)
                srcW = srcH * width / height;
            else
                srcH = srcW * height / width;
        }
        float left = (image.width - srcW) / 2f, bottom = (image.height - srcH) / 2f;
        Color32[] from = image.GetPixels32();
        Color32[] to = new Color32[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int sx = Mathf.Min(image.width - 1, (int)(left + (x + 0.5f) * srcW / width));
                int sy = Mathf.Min(image.height - 1, (int)(bottom + (y + 0.5f) * srcH / height));
                Color32 c = from.Length == image.width * image.height ? from[sy * image.width + sx] : new Color32(0, 0, 0, 0);
                if (round)
                {
                    float dx = (x + 0.5f) / width - 0.5f, dy = (y + 0.5f) / height - 0.5f;
                    if (dx * dx + dy * dy > 0.25f)
                        c.a = 0;
                }
                to[y * width + x] = c;
            }
        }
        Texture2D sized = new Texture2D(width, height);
        sized.SetPixels32(to);
        sized.Apply();
        return sized;
    }

    /// <summary>
    /// The text in the current language, else the English one, else null.
    /// </summary>
    public static string GetStringByLocPrefs(this Dictionary<string, string> strings)
    {
        return GetStringByOrder(new List<string> { LocalizationManager.CurrentLanguageCode, "en" }, strings);
    }

    /// <summary>
    /// The text under the first of the keys that the dictionary holds, else null.
    /// </summary>
    public static string GetStringByOrder(List<string> keys, Dictionary<string, string> strings)
    {
        if (strings == null)
            return null;
        foreach (string key in keys)
        {
            if (key != null && strings.ContainsKey(key))
                return strings[key];
        }
        return null;
    }

    public static bool HasArabicCharacters(this string text)
    {
        if (text == null)
            return false;
        foreach (char c in text)
        {
            if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\u08A0' && c <= '\u08FF')
                || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
                return true;
        }
        return false;
    }
}

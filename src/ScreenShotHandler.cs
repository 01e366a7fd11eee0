/*
 * Captures a preview image from the main camera into the save-image folder. TakeScreenShot records
 * the file name, gives this camera a temporary 960×540 render texture and raises a flag. The next
 * LateUpdate renders the main camera into that texture, reads it into a PNG, writes it under
 * SaveSystemGame.PathImages and releases the texture. The flag is cleared in every LateUpdate, so
 * one request yields at most one image.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class ScreenShotHandler : MonoBehaviour
{
    public static ScreenShotHandler Instance;

    private Camera _camera;

    public string FileName { get; private set; }

    private bool _takeScreenShotOnNextFrame;

    private void Awake()
    {
        Instance = this;

        _camera = GetComponent<Camera>();
    }

    public void TakeScreenShot(string fileName)
    {
        FileName = fileName;

        int height = 540; // /4
        int width = 960; // /4

        // 24 is the depth-buffer bit count. The texture sits on this camera only so that
        // TakeHiResShot can pick it up on the next frame.
        _camera.targetTexture = RenderTexture.GetTemporary(width, height, 24);
        _takeScreenShotOnNextFrame = true;
    }

    private void LateUpdate()
    {
        TakeHiResShot();
    }

    public void TakeShot()
    {
        if (_takeScreenShotOnNextFrame)
        {
            _takeScreenShotOnNextFrame = false;

            RenderTexture renderTexture = _camera.targetTexture;

            var renderResult = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
            Rect rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
            renderResult.ReadPixels(rect, 0, 0, recalculateMipMaps: true);
            byte[] byteArray = renderResult.EncodeToPNG();

            Directory.CreateDirectory(SaveSystemGame.PathImages);

            File.WriteAllBytes(SaveSystemGame.PathImages + "/PRR.png", byteArray);

            RenderTexture.ReleaseTemporary(renderTexture);
            _camera.targetTexture = null;
        }
    }

    public void TakeHiResShot()
    {
        if (_takeScreenShotOnNextFrame)
        {
            RenderTexture renderTexture = _camera.targetTexture;
            Texture2D t2d = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);

            Camera.main.GetComponent<Camera>().targetTexture = renderTexture;
            Camera.main.GetComponent<Camera>().Render();
            // ReadPixels reads from the active render texture, so it must be set before the read
            // and reset afterwards.
            RenderTexture.active = renderTexture;

            Rect rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
            t2d.ReadPixels(rect, 0, 0);
            t2d.Apply();

            Camera.main.GetComponent<Camera>().targetTexture = null;
            RenderTexture.active = null;

            var byteArray = t2d.EncodeToPNG();
            Directory.CreateDirectory(SaveSystemGame.PathImages);
            // Callers choose the name; DeleteSaveFile later looks for the save's name with ".png".
            File.WriteAllBytes(SaveSystemGame.PathImages + "/" + FileName, byteArray);

            RenderTexture.ReleaseTemporary(renderTexture);
            _camera.targetTexture = null;
        }
        _takeScreenShotOnNextFrame = false;
    }
}

/*
 * Opens the Android share sheet with text, a subject and optionally a screenshot of the screen.
 * native is a coroutine: it waits for end of frame, optionally captures the screen through
 * MakeScreenshot, then builds an ACTION_SEND intent over JNI and starts it from Unity's current
 * activity. The processing flag makes an overlapping call end at once until the running one
 * finishes, and screenshot_file carries the captured path from MakeScreenshot back to native. In
 * the editor no intent is sent.
 */
using System;
using System.Collections;
										
public static class Share {
	[NonSerialized]
	private static bool processing = false;
	
	[NonSerialized]
	private static string screenshot_file = string.Empty;
	
	/// <summary>
	/// Removes the file that MakeScreenshot writes, from the same persistentDataPath location.
	/// </summary>
	public static void clear()  {
		string path = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "screenshot.png");
		if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
	}
	
	public static IEnumerator native(string text, string title, int screenshot_scale)  {
		if (processing) yield break;
		processing = true;
		
		yield return new UnityEngine.WaitForEndOfFrame();
		
		if (!UnityEngine.Application.isEditor) {
			screenshot_file = string.Empty;
			
			// A scale of zero or less skips the capture. screenshot_file then stays empty, so no
			// stream extra is added.
			if (screenshot_scale > 0) yield return MakeScreenshot(screenshot_scale);
			
			UnityEngine.AndroidJavaClass intentClass = new UnityEngine.AndroidJavaClass("android.content.Intent");
				
			UnityEngine.AndroidJavaObject intentObject = new UnityEngine.AndroidJavaObject("android.content.Intent");
			intentObject.Call<UnityEngine.AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
			
			if (screenshot_file != string.Empty) {
				UnityEngine.AndroidJavaClass uriClass = new UnityEngine.AndroidJavaClass("android.net.Uri");
				UnityEngine.AndroidJavaObject uriObject = uriClass.CallStatic<UnityEngine.AndroidJavaObject>("parse", "file://" + screenshot_file);
				intentObject.Call<UnityEngine.AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
			}
			
			if (text != string.Empty) intentObject.Call<UnityEngine.AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);
			if (title != string.Empty) intentObject.Call<UnityEngine.AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), title);
			intentObject.Call<UnityEngine.AndroidJavaObject>("setType", "image/*");
			
			UnityEngine.AndroidJavaClass unityPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
			UnityEngine.AndroidJavaObject currentActivity = unityPlayer.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
			
			currentActivity.Call("startActivity", intentObject);
		}
		
		processing = false;
	}
	
	/// <summary>
	/// CaptureScreenshot writes its file asynchronously, so this polls the expected path every 0.2
	/// seconds, up to 25 times (about 5 seconds). It stops early once the file is longer than 100
	/// bytes.
	/// </summary>
	private static IEnumerator MakeScreenshot(int screenshot_scale)  {
		screenshot_file = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "screenshot.png");	
		
		UnityEngine.ScreenCapture.CaptureScreenshot("screenshot.png", screenshot_scale);
			
		int attempts = 25;

		while (attempts > 0) {
			yield return new UnityEngine.WaitForSeconds(0.2f);
			attempts--;
			
			if (System.IO.File.Exists(screenshot_file)) {
				System.IO.FileInfo info = new System.IO.FileInfo(screenshot_file);
				
				if (info.Length > 100) {
					attempts = 0;
					break;
				}
			}
		}
	}
}

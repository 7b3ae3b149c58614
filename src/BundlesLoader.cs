using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class BuildSettings : ScriptableObject
{
	public int BundlesVersionCode;
}

public class BundlesLoader : MonoBehaviour
{
	public BuildSettings buildSettings;
	public UIProgressBar progressBar;
	public UILabel progressLabel;

	private void Start()
	{
		#if (UNITY_ANDROID && !UNITY_EDITOR)
		StartCoroutine(getAndroidOBB());
		#else
		StartCoroutine(loadBundles());
		#endif
	}

	IEnumerator getAndroidOBB(){
		string expansionPath = GooglePlayDownloader.GetExpansionFilePath();
		
		if (String.IsNullOrEmpty(expansionPath)) {
			Debug.LogError("Extension OBB path is NullOrEmpty");
			yield break;
		}
		
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expansionPath);
		
		if (String.IsNullOrEmpty(mainPath)) {
			Debug.Log("Downloading OBB");
			GooglePlayDownloader.FetchOBB();
			do {
				yield return new WaitForSeconds(0.5f);
				mainPath = GooglePlayDownloader.GetMainOBBPath(expansionPath);
			} while (mainPath == null);
		}
		
		StartCoroutine(loadBundles());
	}


	private IEnumerator loadBundles()
	{
		if(ApplicationWrapper.HDAssets)
		{
			GameDataManager.CheckDataIsLoaded();

			progressBar.transform.parent.gameObject.SetActive(true);

			int prevCachedVersion = PlayerPrefs.GetInt("last_cached_bundle_version", -1);

			if (prevCachedVersion != buildSettings.BundlesVersionCode) {
				Caching.CleanCache();
			} 
			
			PlayerPrefs.SetInt("last_cached_bundle_version", buildSettings.BundlesVersionCode);

			for (int i = 0; i < ApplicationWrapper.Scenes.Length; ++i) {
				string path = Path.Combine(Application.streamingAssetsPath, "level" + i + ".unity3d");
				
				WWW download = WWW.LoadFromCacheOrDownload(path, buildSettings.BundlesVersionCode);
				
				yield return download;
				
				if (download.error != null)
				{
					Debug.LogError(download.error);
					yield break;
				}

				AssetBundle bundle = download.assetBundle;

				yield return new WaitForSeconds(0.1f);

				progressBar.value = (float)(i+1) / ApplicationWrapper.Scenes.Length;
				progressLabel.text = LocalizationUtils.LocalizeText("StatusLoadingGame") + " " + ((int)(progressBar.value*100)).ToString() + "%";
			}
		}
		
		ApplicationWrapper.LoadLevel("LaunchGameScene");
	}
}

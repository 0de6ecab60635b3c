/*
 * Gates startup on the main expansion file: off Android it loads scene 1 at once. On Android with
 * no storage path it shows a message and quits after 20 seconds. If the main file is missing it
 * starts the download, polls until the file appears, then loads scene 1.
 */
using UnityEngine;
using System.Collections;

public class ObbLoader : MonoBehaviour
{
	public UILabel StatusLabel;  // label
	
	void Awake () {
		// The label stays hidden unless Start has a message to show.
		StatusLabel.alpha = 0f;
		FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY", false, true);
	}
	
	void Start () {
		print("Start");
		if(Application.platform != RuntimePlatform.Android)
		{
			Application.LoadLevel(1);
			return;
		}
		print("Start");
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		print("expPath: "+expPath);
		if (expPath == null)
		{
			StartCoroutine(NoStorageX());
			return;
		}
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		print("mainPath: "+mainPath);
		if (mainPath != null)
		{
			Application.LoadLevel(1);
		}
		else if(mainPath == null)
		{ 		 	
			// The [ff0000]...[-] tags are NGUI colour markup that turn the first letter of each
			// sentence red.
			StatusLabel.text = "[ff0000]N[-]eed to download media. [ff0000]P[-]lease stay connected!";
			StatusLabel.alpha = 1f;
			StartCoroutine(LoadMyLevel());
		}
		
	}
	
	protected IEnumerator LoadMyLevel()
	{
		print("A1");
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		 string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

		print("A2");
		// Waits 1.5 seconds so the download message is shown before the fetch begins.
		yield return new WaitForSeconds(1.5f);
		print("A3");
		GooglePlayDownloader.FetchOBB();
		print("A4");
		
		// Polls every half second with no time limit, so the scene stays here until the main file
		// exists.
		while (mainPath == null)
		{
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			yield return new WaitForSeconds(0.5f);
		}
		print("A5");
		if (mainPath != null)
		{
			StatusLabel.text = "[ff0000]L[-]oading game...";  
			StatusLabel.alpha = 1f;
			// Yields one frame so the "Loading game" text is drawn before the level load.
			yield return null;
			Application.LoadLevel(1);
		}
	}
	
	IEnumerator NoStorageX(){
		StatusLabel.text = "[ff0000]N[-]o storage is available! [ff0000]P[-]lease insert SD-Card";
		StatusLabel.alpha = 1f; 
		yield return new WaitForSeconds(20);
		Application.Quit();
	}
}

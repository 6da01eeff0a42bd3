/*
 * Shows a dialog that posts a screen capture with a typed message through the Twity client, run by
 * a flow state that LateUpdate advances only while exitCode is -1. The first two parameters are
 * the consumer key and secret, and any further ones are appended to the message. A saved token is
 * reused; otherwise the authorize page opens and the user's PIN is exchanged for a token that is
 * saved. The panels are then hidden, the screen is captured and the edit dialog is shown. Posting
 * uploads the JPG before the status. exitCode ends as 0 on success, 1 on cancel, 2 on error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Twity;

namespace DalraDor.AddOn {
	public class TweetDialog : AddOnGameObject {
		[Serializable]
		public class TweetError {
			[SerializeField]
			public int code;
			public string message;
		}
		[Serializable]
		public class TweetErrors {
			[SerializeField]
			public List<TweetError> errors;
		}
		/// <summary>
		/// Stored as JSON in the save folder; the serialization hooks are empty.
		/// </summary>
		public class AccessToken : ISerializationCallbackReceiver {
			[SerializeField]
			public string accessToken;
			public string accessTokenSecret;
			public void OnBeforeSerialize() { }
			public void OnAfterDeserialize() { }
		}
		/// <summary>
		/// Each LateUpdate handles one state; Wait does nothing until a button or callback sets the
		/// next one.
		/// </summary>
		enum Flow {
			Wait,
			GetToken,
			GetPin,
			CloseDlg,
			Capture,
			OpenDialog,
			Tweet,
			Error,
		}
		Texture2D captureTex = null;
		Sprite captureSprite = null;

		Image captureImage = null;
		GameObject EditDialog = null;
		GameObject InputPin = null;
		GameObject Error = null;

		Flow flow = Flow.Wait;
		string saveFolder = null;
		string[] paramString = null;
		string tweetMessage = null;
		string errorMessage = null;

		bool enableHideCursor = false;

		Regex regex = new Regex(@"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?");


		Button tweetButton = null;

		AccessToken accessToken = null;

		void Start() {
			saveFolder = SingletonClass<global::DalraDor.Config.ConfigData>.Instance.SaveFolder;
		}
		

		void LateUpdate() {
			if(exitCode == -1) {
				
				switch (flow) {
				case Flow.GetToken:
					GetAccessToken();
					break;
				case Flow.GetPin:
					if (EditDialog!=null) {
						EditDialog.SetActive(false);
					}
					if (InputPin != null) {
						InputPin.SetActive(true);
					}
					if (Error != null) {
						Error.SetActive(false);
					}
					flow = Flow.Wait;
					break;
				case Flow.CloseDlg:
					if (EditDialog != null) {
						EditDialog.SetActive(false);
					}
					if (InputPin != null) {
						InputPin.SetActive(false);
					}
					if (Error != null) {
						Error.SetActive(false);
					}
					// The panels are hidden one frame before capture so the screenshot does not
					// show the dialog.
					flow = Flow.Capture;
					break;
				case Flow.Capture:
					StartCoroutine(OpenDialog());
					flow = Flow.Wait;
					break;
				case Flow.OpenDialog:
					if (EditDialog != null) {
						EditDialog.SetActive(true);
					}
					if (InputPin != null) {
						InputPin.SetActive(false);
					}
					if (Error != null) {
						Error.SetActive(false);
					}
					flow = Flow.Wait;
					break;
				case Flow.Tweet:
					if (EditDialog != null) {
						EditDialog.SetActive(false);
					}
					if (InputPin != null) {
						InputPin.SetActive(false);
					}
					if (Error != null) {
						Error.SetActive(false);
					}
					Tweet();
					flow = Flow.Wait;
					break;
				case Flow.Error:
					if (EditDialog != null) {
						EditDialog.SetActive(false);
					}
					if (InputPin != null) {
						InputPin.SetActive(false);
					}
					if (Error != null) {
						Error.SetActive(true);
					}
					// ErrorMessage sets Wait, so the text is written once; the user's OK then ends
					// with exitCode 2.
					ErrorMessage();
					break;
				}
			}
		}


		// Use this for initialization
		public override void Initialize(string[] param) {
			exitCode = -1;
			flow = Flow.GetToken;
			paramString = param;
			
			if(param.Length < 2) {
				return;
			}
			Twity.Oauth.consumerKey = param[0];
			Twity.Oauth.consumerSecret = param[1];

			CanvasScaler canvasScaler = gameObject.GetComponent<CanvasScaler>();
			if(canvasScaler != null) {
				canvasScaler.referenceResolution = SingletonClass<SystemData>.Instance.ScreenResolution;
			}

			gameObject.SetActive(true);

			Transform tf = transform.Find("EditDialog");
			if (tf != null) {
				EditDialog = tf.gameObject;

				tf = tf.Find("Tweet");
				if (tf != null) {
					tweetButton = tf.gameObject.GetComponent<Button>();
				}
			}

			tf = transform.Find("InputPin");
			if (tf != null) {
				InputPin = tf.gameObject;
			}
			tf = transform.Find("ErrorMessage");
			if (tf != null) {
				Error = tf.gameObject;
			}

			if (EditDialog != null) {
				EditDialog.SetActive(false);
			}
			if (InputPin != null) {
				InputPin.SetActive(false);
			}
			if (Error != null) {
				Error.SetActive(false);
			}

			ClearPin();
			ClearMessage();

			if (captureImage == null && EditDialog != null) {
				tf = EditDialog.transform.Find("ImageCapture");
				if (tf != null) {
					captureImage = tf.gameObject.GetComponent<Image>();
				}
			}

			// Game input and cursor hiding are turned off while the dialog is open; the previous
			// hiding setting is kept for Exit to restore.
			Cs2InputManager.Instance.Enable(false);
			enableHideCursor = Cs2InputManager.Instance.IsEnableHideCursor();
			Cs2InputManager.Instance.EnableHideCursor(false);
		}

		/// <summary>
		/// Texture and sprite are engine objects, so they are destroyed explicitly rather than just
		/// dropped.
		/// </summary>
		public override void Exit() {
			Cs2InputManager.Instance.Enable(true);
			Cs2InputManager.Instance.EnableHideCursor(enableHideCursor);
			exitCode = -1;
			flow = Flow.Wait;
			gameObject.SetActive(false);
			if(captureTex != null) {
				Destroy(captureTex);
				captureTex = null;
			}
			if(captureSprite != null) {
				Destroy(captureSprite);
				captureSprite = null;
			}
		}

		public void OnTweet() {
			flow = Flow.Tweet;
		}
		public void OnCancel() {
			exitCode = 1;
		}

		/// <summary>
		/// A missing PIN field counts as cancel; an empty text still goes to the token exchange.
		/// </summary>
		public void OnPinOk() {
			string pin = GetPin();
			if(pin == null) {
				exitCode = 1;
			} else {
				GenerateAccessToken(pin);
			}
		}
		public void OnPinCancel() {
			exitCode = 1;
		}

		public void OnErrorOK() {
			if (Error != null) {
				Error.SetActive(false);
			}
			
			exitCode = 2;
		}

		/// <summary>
		/// Waiting for end of frame lets ReadPixels read the frame just rendered with the panels
		/// hidden; the capture becomes the preview, the remaining count is refreshed, and the next
		/// LateUpdate shows the edit dialog.
		/// </summary>
		IEnumerator OpenDialog() {
			yield return new WaitForEndOfFrame();

			Capture();

			CreateSprite(captureTex);

			if (captureImage != null) {
				captureImage.sprite = captureSprite;
			}
			ValueChangeCheck();
			flow = Flow.OpenDialog;
		}

		void Capture() {
			if (captureTex != null) {
				Destroy(captureTex);
				captureTex = null;
			}

			int width = Screen.width;
			int height = Screen.height;
			
			captureTex = new Texture2D(width, height, TextureFormat.RGB24, false);
			Rect rect = new Rect(0, 0, width, height);
			captureTex.ReadPixels(rect, 0, 0);
			captureTex.Apply();
		}

		void CreateSprite(Texture2D tex2D) {
			if (captureSprite != null) {
				Destroy(captureSprite);
				captureSprite = null;
			}

			captureSprite = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), new Vector2(0.5f, 0.5f), 1.0f);
		}


		/// <summary>
		/// The token file is read only while no token is held. Without one, flow moves to GetPin
		/// and the request-token coroutine starts; with one, it goes straight to CloseDlg.
		/// </summary>
		void GetAccessToken() {
			if(accessToken == null) {
				string fileName = saveFolder + "/twitter.json";
				if (System.IO.File.Exists(fileName)) {
					string json = System.IO.File.ReadAllText(fileName);
					accessToken = JsonUtility.FromJson<AccessToken>(json);
				}
			}
			if(accessToken == null) {
				flow = Flow.GetPin;
				StartCoroutine(Twity.Client.GenerateRequestToken(RequestCallback));
			} else {
				//認証済み
				flow = Flow.CloseDlg;
			}
		}

		void SaveAccessToken() {
			if (accessToken == null) {
				return;
			}
			string json = JsonUtility.ToJson(accessToken);
			System.IO.File.WriteAllText(saveFolder + "/twitter.json", json);
		}

		string GetPin() {
			string pin = null;
			Transform tf = InputPin.transform.Find("EditPin");
			if (tf != null) {
				InputField field = tf.gameObject.GetComponent<InputField>();
				if (field != null) {
					pin = field.text;
				}
			}
			return pin;
		}
		void ClearPin() {
			Transform tf = InputPin.transform.Find("EditPin");
			if (tf != null) {
				InputField field = tf.gameObject.GetComponent<InputField>();
				if (field != null) {
					field.text = "";
				}
			}
		}

		string GetMessage() {
			string mes = null;
			Transform tf = EditDialog.transform.Find("Message");
			if (tf != null) {
				InputField field = tf.gameObject.GetComponent<InputField>();
				if (field != null) {
					mes = field.text;
				}
			}
			return mes;
		}
		void ClearMessage() {
			Transform tf = EditDialog.transform.Find("Message");
			if (tf != null) {
				InputField field = tf.gameObject.GetComponent<InputField>();
				if (field != null) {
					field.text = "";
				}
			}
		}


		/// <summary>
		/// Appends every parameter from index 2 on, after Escape, separated by spaces, skipping
		/// empty ones; e.g. "hi" with extra parameters "a\/b" and "" gives "hi a/b".
		/// </summary>
		string ApendMessage(string org) {
			string ret = org;
			for (int i = 2; i < paramString.Length; i++) {
				string add = Escape(paramString[i]);
				if (!string.IsNullOrEmpty(add)) {
					ret += " " + add;
				}
			}
			return ret;
		}

		/// <summary>
		/// A character counts as wide when code page 932 encodes it in more than one byte.
		/// </summary>
		bool IsWideChar(string str, int idx) {
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding(932);
			if (enc == null) {
				return false;
			}
			string s = str.Substring(idx, 1);
			if (enc.GetBytes(s).Length <= 1) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the length of a URL match starting exactly at idx, else 0; a match found later
		/// in the string does not count.
		/// </summary>
		int IsUrl(string mes, int idx) {
			Match m = regex.Match(mes, idx);
			if (m.Index == idx) {
				return m.Length;
			}
			return 0;
		}

		int GetRemain() {
			string mes = GetMessage();
			mes = ApendMessage(mes);
			int total = 0;
			for (int i = 0; i < mes.Length; i++) {
				//urlか
				int urlLen = IsUrl(mes, i);
				if (urlLen > 0) {
					total += 24;
					i += urlLen - 1;
					continue;
				}
				
				if (IsWideChar(mes, i)) {
					//全角
					total += 2;
				} else {
					total ++;
				}
			}

			return 280 - total;
		}

		/// <summary>
		/// Shows the remaining count and disables the post button while it is negative; nothing
		/// changes if the Remain text is missing.
		/// </summary>
		public void ValueChangeCheck() {
			Transform tf = EditDialog.transform.Find("Remain");
			if (tf != null) {
				UnityEngine.UI.Text text = tf.gameObject.GetComponent<UnityEngine.UI.Text>();
				if (text != null) {
					int remain = GetRemain();
					text.text = string.Format("残り {0} 文字", remain);
					if(tweetButton != null) {
						if(remain < 0) {
							tweetButton.interactable = false;
						} else {
							tweetButton.interactable = true;
						}
					}
				}
			}
		}

		string Escape(string org) {
			return org.Replace("\\/", "/");
		}

		/// <summary>
		/// A missing Message field ends with exitCode 2; otherwise the capture is sent as JPG, and
		/// the status is posted only after that upload succeeds.
		/// </summary>
		bool Tweet() {
			//ツイートする
			string mes = GetMessage();
			if (mes == null) {
				exitCode = 2;
				return false;
			}
			tweetMessage = ApendMessage(mes);
			byte[] data = null;
			if (captureTex != null) {
				data = captureTex.EncodeToJPG();
			}
			UploadWithMedia(data);
			return true;
		}


		void ErrorMessage() {
			if(Error == null) {
				exitCode = 2;
				flow = Flow.Wait;
				return;
			}

			Transform tf = Error.transform.Find("ErrorText");
			if (tf != null) {
				UnityEngine.UI.Text text = tf.gameObject.GetComponent<UnityEngine.UI.Text>();
				if (text != null) {
					text.text = errorMessage;
				}
			}
			flow = Flow.Wait;
		}

		// Users -> Login & Profile -> Sign in with Twitter	
		void RequestCallback(bool success) {
			// Opens the authorize page, where the user gets the PIN typed into the PIN panel;
			// failure ends with exitCode 2.
			if (!success) {
				exitCode = 2;
				return;
			}
			Application.OpenURL(Twity.Oauth.authorizeURL);
		}

		// Users -> Login & Profile -> Sign in with Twitter
		void GenerateAccessToken(string pin) {
			StartCoroutine(Twity.Client.GenerateAccessToken(pin, AccessTokenCallback));
		}

		/// <summary>
		/// Copies the token the client now holds and saves it so later sessions skip the PIN, then
		/// moves on to capture.
		/// </summary>
		void AccessTokenCallback(bool success) {
			if (!success) {
				exitCode = 2;
				return;
			}
			if(accessToken == null) {
				accessToken = new AccessToken();
			}

			accessToken.accessToken = Twity.Oauth.accessToken;
			accessToken.accessTokenSecret = Twity.Oauth.accessTokenSecret;

			SaveAccessToken();

			flow = Flow.CloseDlg;
		}


		/// <summary>
		/// The held token is written back into the client's static OAuth settings, since on the
		/// saved-file path nothing else sets them; the image goes as base64.
		/// </summary>
		void UploadWithMedia(byte[] data) {
			string dataStr = Convert.ToBase64String(data);
			Twity.Oauth.accessToken = accessToken.accessToken;
			Twity.Oauth.accessTokenSecret = accessToken.accessTokenSecret;
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters["media_data"] = dataStr;

			StartCoroutine(Twity.Client.Post("media/upload", parameters, MediaUploadCallback));
		}

		/// <summary>
		/// On success the returned media_id is attached to a status post with tweetMessage. On
		/// failure the response becomes one code line and one message line per error, or is shown
		/// raw if it does not parse.
		/// </summary>
		void MediaUploadCallback(bool success, string response) {
			if (success) {
				Twity.DataModels.Core.UploadMedia upload =
				JsonUtility.FromJson<Twity.DataModels.Core.UploadMedia>(response);

				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters["media_ids"] = upload.media_id.ToString();
				parameters["status"] = tweetMessage;

				StartCoroutine(Twity.Client.Post("statuses/update", parameters, StatusesUpdateCallback));
			} else {
				Debug.Log(response);
				flow = Flow.Error;
				TweetErrors errors = JsonUtility.FromJson<TweetErrors>(response);
				if(errors == null) {
					errorMessage = response;
					return;
				}
				errorMessage = "";
				foreach (TweetError te in errors.errors) {
					errorMessage += string.Format("code : {0}\n", te.code);
					errorMessage += te.message + "\n";
				}
			}
			
		}

		void StatusesUpdateCallback(bool success, string response) {
			if (success) {
				exitCode = 0;
				flow = Flow.Wait;
			} else {
				Debug.Log(response);
				errorMessage = response;
				flow = Flow.Error;
			}
		}
	}
}

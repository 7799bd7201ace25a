/*
 * Shows the player's name and avatar on the start screen and lets a player whose platform login
 * failed rename themselves. OnShow takes the name from the platform user or from the stored fake
 * profile, presents the start view, and shows the edit icon only when login failed. It then
 * fetches the user info and puts the avatar on both this view and the info bar. onUserNameClick
 * opens the input with OK and Cancel and remembers the starting text. onOKClick ignores empty
 * text, closes the input on an unchanged name, and otherwise sends the new nickname. On success
 * the nickname is saved in PlayerPrefs and shown here and on the info bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EasyMobile;
using System.Net.NetworkInformation;

public class AvatarSelectView : MonoBehaviour 
{
	public TextMeshProUGUI playerName;
	public NickNameField _playerName;
	public RawImage playerAvatar;
	public InfoBar infoBar;
	public InputField inputField;

	public GameObject inputFieldOK;
	public GameObject inputFieldCancel;

	public NoInternetView userNameUsedView;

	public string preEdit;

	public GameObject editImg;

	public void OnShow()
	{
		if (GameServices.LocalUser != null)
		{
			_playerName.SetText (GameServices.LocalUser.userName);
		}
		else
		{
			if (Singleton<FakePlayer>.Instance.userLoginFailed)
			{
				_playerName.SetText (Singleton<FakePlayer>.Instance.GetFakePlayerInfo ().userName);
			}
		}
			
		Singleton<ViewsManager>.Instance.PresentView("StartScreenView");

		editImg.SetActive (Singleton<FakePlayer>.Instance.userLoginFailed);

		GetUser();
	}

	public void GetUser(int attempt = 0)
	{
		// Retries a few times after a delay until a response with user info arrives.
		Singleton<APIManager>.Instance.GetUserInfo( 
			Singleton<APIManager>.Instance.GetUserId(), 
			( APIManager.UserInfoContainer response ) => 
			{
				if (response == null || response.userInfo == null)
				{
					Singleton<APIManager>.Instance.Retry(this, attempt, () => GetUser(attempt + 1));
					return;
				}

				// Avatar numbers from the server start at 1, so avatar 3 reads intAvatars[2].
				Texture2D newTexture = Singleton<APIManager>.Instance.intAvatars[response.userInfo.avatar-1];

				playerAvatar.texture = newTexture;
				infoBar.playerAvatar.texture = newTexture;

			});
	}

	public void onUserNameClick()
	{
		// Clicking the name does nothing for a player who logged in to the platform.
		if (!Singleton<FakePlayer>.Instance.userLoginFailed) {
			return;
		}
		
		inputField.gameObject.SetActive (true);

		inputFieldOK.SetActive (true);
		inputFieldCancel.SetActive (true);

		if (GameServices.LocalUser != null)
		{
			inputField.text = GameServices.LocalUser.userName;
		}
		else
		{
			if (Singleton<FakePlayer>.Instance.userLoginFailed)
			{
				inputField.text = Singleton<FakePlayer>.Instance.GetFakePlayerInfo ().userName;
			}
		}

		// preEdit lets onOKClick tell an unchanged name from a new one and skip the server call.
		preEdit = inputField.text;
	}

	public void onCancelClick()
	{
		inputField.gameObject.SetActive (false);
		inputFieldOK.SetActive (false);
		inputFieldCancel.SetActive (false);
	}

	public void onOKClick()
	{

		if (inputField.text.Length < 1)
		{
			return;
		}

		if (inputField.text == preEdit)
		{
			inputField.gameObject.SetActive (false);
			inputFieldOK.SetActive (false);
			inputFieldCancel.SetActive (false);

			return;
		}

		UpdateNickName (inputField.text);
	}
		

	public void UpdateNickName(string name, int attempt = 0)
	{
		Singleton<APIManager>.Instance.UpdateNickName2(
			Singleton<APIManager>.Instance.GetUserId(),
			inputField.text,
			(UnityEngine.Networking.UnityWebRequest www)=>
			{

				// Network errors and unparseable replies are retried a few times after a delay.
				if (www.isNetworkError) {
					Singleton<APIManager>.Instance.Retry(this, attempt, () => UpdateNickName(name, attempt + 1));
					return;
				}

				APIManager.UserInfoContainer container = JsonUtility.FromJson<APIManager.UserInfoContainer> (www.downloadHandler.text);

				if (container == null || container.userInfo == null)
				{
					Singleton<APIManager>.Instance.Retry(this, attempt, () => UpdateNickName(name, attempt + 1));
					return;
				}

				// A "name taken" reply shows userNameUsedView and leaves the input and its buttons
				// open, so another name can be entered.
				if (container.status == "error" && container.message == "Никнейм занят") {
					Debug.Log ("ТАКОЙ НИК УЖЕ ЕСТЬ!");
					userNameUsedView.IsShow = true;
					return;
				}
				
				// Overwriting fake_name makes GetFakePlayerInfo return the new name later, as long
				// as fake_id is also stored.
				PlayerPrefs.SetString ("fake_name", container.userInfo.nickName);
				PlayerPrefs.Save ();
				
				_playerName.SetText (container.userInfo.nickName);

				inputField.gameObject.SetActive (false);

				inputFieldOK.SetActive (false);
				inputFieldCancel.SetActive (false);

				infoBar._playerName.SetText (container.userInfo.nickName);

			});
	}
}

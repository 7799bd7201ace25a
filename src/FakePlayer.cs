/*
 * Keeps a local identity for a player whose platform login failed. userLoginFailed follows the
 * GameServices login events hooked up in Awake. GetFakePlayerInfo returns the id and name saved in
 * PlayerPrefs. When either key is missing, it generates both values, saves them and returns them,
 * so later calls return the same pair.
 */
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;
using EasyMobile;

public class FakePlayer : Singleton<FakePlayer> {

	public TextAsset names_01;
	public TextAsset names_02;

	public struct FakePlayerInfo {
		public string userName;
		public string userId;
	};

	public string id_prefix;
	public string chars = "0123456789";

	public bool userLoginFailed = false;

	protected FakePlayer() { }

	void Awake () 
	{
		GameServices.UserLoginFailed += GameServices_UserLoginFailed;
		GameServices.UserLoginSucceeded += GameServices_UserLoginSucceeded;
		
	}

	void GameServices_UserLoginSucceeded ()
	{
		userLoginFailed = false;
	}

	void GameServices_UserLoginFailed ()
	{
		userLoginFailed = true;
	}

	public FakePlayerInfo GetFakePlayerInfo()
	{
		if (PlayerPrefs.HasKey("fake_id") && PlayerPrefs.HasKey("fake_name"))
		{
			string userName = PlayerPrefs.GetString("fake_name");
			string userId = PlayerPrefs.GetString("fake_id");

			return new FakePlayerInfo() {userId = userId, userName = userName};
		}
		else
		{
			string userName_ = GenerateUserName();
			string userId_ = GenerateUserId(20);

			PlayerPrefs.SetString("fake_id", userId_);
			PlayerPrefs.SetString("fake_name", userName_);
			PlayerPrefs.Save();

			return new FakePlayerInfo() {userId = userId_, userName = userName_};
		}
	}

	public string GenerateUserId(int length)
	{
		var stringChars = new char[length];

		for (int i = 0; i < stringChars.Length; i++)
		{
			// Each character is drawn from chars. With the default digits and length 20, the id is
			// id_prefix followed by 20 digits.
			stringChars[i] = chars[Random.Range(0, chars.Length)];
		}

		var finalString = new string(stringChars);
		return id_prefix + finalString;
	}

	public string GenerateUserName()
	{
		string userName = string.Empty;

		// Splitting on single line breaks leaves blank entries, for example between the \r and the
		// \n of a Windows line end. The loops below redraw until a non-blank line is picked.
		string[] strings_01 = Regex.Split(names_01.text, "\n|\r|\r\n");
		string[] strings_02 = Regex.Split(names_02.text, "\n|\r|\r\n");

		int rnd1 = Random.Range(0, strings_01.Length);
		int rnd2 = Random.Range (0, strings_02.Length);

		while (string.IsNullOrWhiteSpace (strings_01 [rnd1])) {
			rnd1 = Random.Range(0, strings_01.Length);
		}

		while (string.IsNullOrWhiteSpace (strings_02 [rnd2])) {
			rnd2 = Random.Range (0, strings_02.Length);
		}

		userName = strings_01 [rnd1] + strings_02 [rnd2];

		// The upper bound 7 is exclusive, so 1 to 6 random digits are appended, for example a
		// first part, a second part and then "482".
		int rndLength = Random.Range (1, 7);

		string postfix = string.Empty;

		for (int i = 0; i < rndLength; i++) {
			postfix += Random.Range (0, 10).ToString ();
		}

		userName += postfix;

		return userName;
	}
}

/*
 * Wraps every call to the game's HTTP backend. Each public method starts a coroutine on this
 * component that builds a GET query or POST form, sends it with UnityWebRequest, and returns the
 * outcome to a callback or event: parsed JSON from JsonUtility, raw text, or null, an empty string
 * or "error" on failure. Each URL is baseURL plus a per-endpoint path set in the Inspector, and
 * the user id comes from GetUserId. Some calls chain requests: UpdateRealGames and GetPomogators
 * read user info first, and AddToBalance then posts a transaction. Failed transactions, balance
 * additions and GetPomogators reads are sent again through Retry, and a few methods stop their
 * previous coroutine so only the latest request of that kind runs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using EasyMobile;

public class APIManager : Singleton<APIManager> 
{
	/// <summary>
	/// Every public request method follows this shape: it only starts the coroutine on this
	/// component and returns at once. The result arrives later through the callback. If the
	/// manager's GameObject is inactive, Unity does not start the coroutine. If the GameObject is
	/// deactivated or destroyed while a request is in flight, the coroutine stops and the callback
	/// never runs.
	/// </summary>
	public void SetAvatar(int avatar, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(setAvatar(avatar, callback));
	}
	private IEnumerator setAvatar(int avatar, UnityAction<UserInfoContainer> callback)
	{
		// The form keys must match the names the server reads. Most endpoints here use "userID",
		// while the task endpoints further down use "user_id".
		WWWForm form = new WWWForm();
		form.AddField("userID", GetUserId());
		form.AddField("avatar", avatar);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + setAvatarURL, form))
		{

			Debug.Log(www.url);

			yield return www.SendWebRequest();

			// Only transport failures and HTTP status codes of 400 or above count as failure. A
			// 200 reply whose JSON reports an error still goes to the parse branch and reaches the
			// callback as a non-null container.
			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				// JsonUtility fills only the fields whose names match the JSON keys exactly and
				// leaves the rest at default values. A body that is not valid JSON makes FromJson
				// throw, so the callback is not reached.
				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(responseText);
				callback(response);
			}
		}
	}

	[Serializable]
	public class AvatarsCollection
	{
		/// <summary>
		/// Field names are the JSON keys. Renaming one makes JsonUtility leave it at its default
		/// value.
		/// </summary>
		public Avatar[] avatars;
	}
	[Serializable]
	public class Avatar
	{
		public int id;
		public string url;
		public int free;
	}
	public void GetAvatars(UnityAction<AvatarsCollection> callback)
	{
		StartCoroutine(getAvatars(callback));
	}
	/// <summary>
	/// Unlike setAvatar, a failure here passes null without logging the error text.
	/// </summary>
	private IEnumerator getAvatars(UnityAction<AvatarsCollection> callback)
	{
		string uri = baseURL + getAvatarsURL;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				AvatarsCollection response = JsonUtility.FromJson<AvatarsCollection>(responseText);
				callback(response);
			}
		}
	}



	/// <summary>
	/// The id is chosen in this order. A signed-in game-services user supplies its own id. With no
	/// signed-in user, the fake player's id is used if its login-failed flag is set, and otherwise
	/// the Inspector value editor_user_id is used. Every request that calls this reads the id at
	/// send time, so a retry sent after sign-in carries the new id.
	/// </summary>
	public string GetUserId()
	{
		if (GameServices.LocalUser == null)
		{
			if(Singleton<FakePlayer>.Instance.userLoginFailed)
				return Singleton<FakePlayer>.Instance.GetFakePlayerInfo().userId;

			return editor_user_id;
		}
		else
			return GameServices.LocalUser.id;
	}

	/// <summary>
	/// Uses the same order of checks as GetUserId, but the last fallback is an empty string rather
	/// than an Inspector value.
	/// </summary>
	public string GetUserName()
	{
		if (EasyMobile.GameServices.LocalUser == null)
		{
			if (Singleton<FakePlayer>.Instance.userLoginFailed)
				return Singleton<FakePlayer>.Instance.GetFakePlayerInfo().userName;

			return string.Empty;
		}
		else
			return EasyMobile.GameServices.LocalUser.userName;
	}

	#region API GET VERSION
	[Serializable]
	public class VersionsCollection
	{
		public Version[] versions;
	}
	[Serializable]
	public class Version
	{
		public int id;
		public string version;
		public string ios;
	}
	public void GetVersion(UnityAction<VersionsCollection> callback)
	{
		StartCoroutine(getVersion(callback));
	}
	/// <summary>
	/// Sends a plain GET with no user id, and passes null when the request fails.
	/// </summary>
	private IEnumerator getVersion(UnityAction<VersionsCollection> callback)
	{
		string uri = baseURL + getVersionURL;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				VersionsCollection response = JsonUtility.FromJson<VersionsCollection>(responseText);
				callback(response);
			}
		}
	}
	#endregion

	#region API TRANSACTION

	/// <summary>
	/// This type is not marked Serializable and is never parsed from JSON. Its five values are
	/// copied one by one into form fields by Transaction.
	/// </summary>
	public class STransaction
	{
		public int type;
		public int summ;
		public int purpose; //id  покупки
		public int location; // 0 - там, где списывают 1 - там, где получают
		public int task;

		public STransaction(int _type, int _summ, int _purpose, int _location, int  _task)
		{
			type = _type;
			summ = _summ;
			purpose = _purpose;
			location = _location;
			task = _task;
		}
	}

	public void Transaction(STransaction transaction)
	{
		Transaction(transaction.type, transaction.summ, transaction.purpose, transaction.location, transaction.task);

	}
	/// <summary>
	/// Location and task default to 0. Every call starts at attempt 0, which is the count that
	/// Retry checks against RETRY_LIMIT.
	/// </summary>
	public void Transaction(int type, int summ, int purpose, int location = 0, int task = 0)
	{
		StartCoroutine(transaction(type, summ, purpose, location, task, 0));
	}
	/// <summary>
	/// No callback is given, so success is silent. On failure, each attempt asks Retry to start the
	/// next one with attempt + 1. With RETRY_LIMIT 5, attempts 0 to 4 can each schedule one more
	/// send, so up to six sends happen in total. After that, the failure is only logged.
	/// </summary>
	private IEnumerator transaction(int type, int summ, int purpose, int location, int task, int attempt)
	{
		Debug.Log(string.Format("TRANSACTION {0} {1} {2} {3} {4}", type.ToString(), summ.ToString(), purpose.ToString(), location.ToString(), task.ToString()));
		string userID = GetUserId();

		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("type", type);
		form.AddField("summ", summ);
		form.AddField("purpose", purpose);
		form.AddField("location", location);
		form.AddField("task", task);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + transactionURL, form))
		{

			Debug.Log(www.uri);

			yield return www.SendWebRequest();


			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				// The lambda captures the original arguments, so every resend posts the same type,
				// amount, purpose, location and task.
				Retry(this, attempt, () => StartCoroutine(transaction(type, summ, purpose, location, task, attempt + 1)));
			}
		}
	}
#endregion

	#region RETRY
	// A failed request is sent again RETRY_DELAY seconds later, at most RETRY_LIMIT times in a row.
	// The wait runs on the caller, so the retries end when the caller is disabled or destroyed.
	public const float RETRY_DELAY = 1f;
	public const int RETRY_LIMIT = 5;

	/// <summary>
	/// Returns true only when a delayed call was scheduled. A caller that ignores the result learns
	/// nothing when the limit is reached. Example: attempt 5 gives 5 &gt;= 5, so the method returns
	/// false and nothing is scheduled.
	/// </summary>
	public bool Retry(MonoBehaviour owner, int attempt, UnityAction retry)
	{
		// A destroyed owner compares equal to null under Unity's object equality, so this check
		// also covers destroyed components.
		if (attempt >= RETRY_LIMIT || owner == null || !owner.isActiveAndEnabled)
		{
			return false;
		}
		owner.StartCoroutine(retryLater(retry));
		return true;
	}
	private IEnumerator retryLater(UnityAction retry)
	{
		// WaitForSeconds follows scaled time, so while Time.timeScale is 0 the retry waits.
		yield return new WaitForSeconds(RETRY_DELAY);
		retry();
	}
	#endregion

	#region API REGISTRY

	public void Registry(int timezone, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(registry(timezone, callback));
	}
	/// <summary>
	/// Registers the current user. The nickname comes from the signed-in user, or from the fake
	/// player's info whenever no user is signed in, whether or not its login-failed flag is set.
	/// </summary>
	private IEnumerator registry(int timezone, UnityAction<UserInfoContainer> callback)
	{
		Debug.Log("REGISTRY");
		string userID = GetUserId();
		string nickName = GameServices.LocalUser == null ? Singleton<FakePlayer>.Instance.GetFakePlayerInfo().userName : GameServices.LocalUser.userName;

		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		// Always sends 0 here, whatever platform the build runs on.
		form.AddField("os", 0); //0 - ios  1 - android
		form.AddField("timezone", timezone); 
		form.AddField("nickName", nickName);
		// Maps the device language to a server code. Russian gives 1, English gives 2, and every
		// Chinese variant gives 3. Any other language keeps the default of 1, so German also sends
		// 1.
		int systemLanguage = 1;
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Russian:
				systemLanguage = 1;
				break;
			case SystemLanguage.English:
				systemLanguage = 2;
				break;
			case SystemLanguage.Chinese:
				systemLanguage = 3;
				break;
			case SystemLanguage.ChineseSimplified:
				systemLanguage = 3;
				break;
			case SystemLanguage.ChineseTraditional:
				systemLanguage = 3;
				break;
		}
		form.AddField("lang", systemLanguage);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + registryURL,form))
		{

			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				// On failure the response body is logged too, because the server may explain an
				// HTTP error in it.
				Debug.Log(www.error + " " + www.downloadHandler.text);
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(responseText);
				callback(response);
			}
		}
	}
	#endregion

	#region API UPDATE REAL GAMES
	/// <summary>
	/// Reads the stored total, adds value, then posts the new total. Example: a stored total of 10
	/// with value 1 posts 11. If the read fails or has no userInfo, nothing is posted and the
	/// caller is not told.
	/// </summary>
	public void UpdateRealGames(int value)
	{
		GetUserInfo(GetUserId(), delegate (UserInfoContainer response)
		{
			if(response!= null && response.userInfo != null)
			{
				int totalgames_real = response.userInfo.totalgames_real + value;
				StartCoroutine(updateRealGames(totalgames_real));
			}
		});
	}
	/// <summary>
	/// Sends the absolute total, not a difference, and ignores the reply.
	/// </summary>
	private IEnumerator updateRealGames(int value)
	{
		string userID = GetUserId();

		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("totalgames_real", value);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateRealGamesURL, form))
		{
			yield return www.SendWebRequest();
		}
	}
	#endregion

	#region API SERVER TIME
	[Serializable]
	public class ServerTme
	{
		public string date;
	}
	private Coroutine getServerTimeCoroutine;
	
	public void GetServerTime(UnityAction<string> callback)
	{
		StartCoroutine(getServerTime(callback));
	}
	/// <summary>
	/// Passes the raw body through without parsing it. Failure gives an empty string, so callers
	/// must treat an empty result as "no time".
	/// </summary>
	private IEnumerator getServerTime(UnityAction<string> callback)
	{
		string uri = baseURL + getServerTimeURL;
		Debug.Log(uri);
		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback(string.Empty);
			}
			else
			{
				string responseText = www.downloadHandler.text;				
				callback(responseText);
			}
		}
	}
	#endregion

	#region API GET POMOGATORS p1 p2
	/// <summary>
	/// Reads p1 and p2 from the user info. If the read fails or has no userInfo, the whole read is
	/// repeated through Retry with attempt + 1. The callback runs only on success, so once the
	/// limit is reached or this component is inactive, it is never called.
	/// </summary>
	public void GetPomogators(UnityAction<int, int> callback, int attempt = 0)
	{
		GetUserInfo(GetUserId(), delegate (UserInfoContainer response) 
		{
			if (response == null || response.userInfo == null)
			{
				Debug.Log("GetPomogators FAIL");
				Retry(this, attempt, () => GetPomogators(callback, attempt + 1));
			}
			else
			{
				callback(response.userInfo.p1, response.userInfo.p2);
			}
		});
							  
	}
	private Coroutine getPomogatorsCoroutine;
	/// <summary>
	/// Every failure here yields (0, 0), so a failure looks the same as a user who truly has zero
	/// of both.
	/// </summary>
	private IEnumerator getPomogators(UnityAction<int,int> callback)
	{			
		string userID = GetUserId();
		string uri = baseURL + getUserInfoURL + "?userID=" + userID;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback(0,0);
			}
			else
			{
				var response = JsonUtility.FromJson<UserInfoContainer>(www.downloadHandler.text);
				if (response == null || response.userInfo == null)
				{
					callback(0, 0);
				}
				else
				{
					callback(response.userInfo.p1, response.userInfo.p2);
				}
			}
		}
	}
	#endregion

	#region API SET PUBLIC
	private Coroutine setPublicCoroutine;
	public void SetPublic(int task_id, int value, UnityAction<string> callback)
	{
		StartCoroutine(setPublic(task_id, value, callback));
	}
	/// <summary>
	/// Returns the raw reply text, or an empty string on failure, so callers must parse it
	/// themselves.
	/// </summary>
	private IEnumerator setPublic(int task_id, int value, UnityAction<string> callback)
	{
		string userID = GetUserId();
		WWWForm form = new WWWForm();
		form.AddField("user_id", userID);
		form.AddField("task_id", task_id);
		form.AddField("public", value);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + setPublicURL, form))
		{
			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SET USER TASK PUBLIC ERROR");
				callback(string.Empty);
			}
			else
				callback(www.downloadHandler.text);
		}
	}
	#endregion

	#region API SET COUNT
	public void SetCount(int task_id, int count, UnityAction<string> callback)
	{
		StartCoroutine(setCount(task_id, count, callback));
	}
	/// <summary>
	/// Works like setPublic but sends "count". Failure is likewise reported as an empty string.
	/// </summary>
	private IEnumerator setCount(int task_id, int count, UnityAction<string> callback)
	{
		string userID = GetUserId();
		WWWForm form = new WWWForm();
		form.AddField("user_id", userID);
		form.AddField("task_id", task_id);
		form.AddField("count", count);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + setTaskCountURL, form))
		{
			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SET USER TASK COUNT ERROR");
				callback(string.Empty);
			}
			else
				callback(www.downloadHandler.text);
		}
	}
	#endregion

	#region API UPDATE P2
	private Coroutine setCountCoroutine;
	public void UpdateP2(int value, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(updateP2(value, callback));
	}
	private Coroutine updateP2Coroutine;
	/// <summary>
	/// Sends the new p2 value. The callback receives the parsed container, which holds the server's
	/// copy of the user, or null on failure.
	/// </summary>
	private IEnumerator updateP2(int value, UnityAction<UserInfoContainer> callback)
	{
		string userID = GetUserId();
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("p2", value);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateP2URL, form))
		{
			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("UPDATE P2 ERROR");
				callback(null);
			}
			else
			{
				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(www.downloadHandler.text);
				callback(response);
			}
		}
	}
	#endregion

	#region API UPDATE P1
	private Coroutine updateP1Coroutine;
	public void UpdateP1(int value, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(updateP1(value, callback));
	}
	/// <summary>
	/// Works like updateP2 but for the p1 field and URL.
	/// </summary>
	private IEnumerator updateP1(int value, UnityAction<UserInfoContainer> callback)
	{
		string userID = GetUserId();
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("p1", value);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateP1URL, form))
		{
			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("UPDATE P1 ERROR");
				callback(null);
			}
			else
			{
				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(www.downloadHandler.text);
				callback(response);
			}
		}
	}
	#endregion

	#region API SET USER TASK STATUS
	private Coroutine setUserTaskStatusCoroutine;
	public void SetUserTaskStatus(int task_id, int status, UnityAction<string> callback)
	{
		 StartCoroutine(setUserTaskStatus(task_id,status,callback));
	}
	/// <summary>
	/// Sends the new status for one task of the current user, and returns the raw reply or an empty
	/// string.
	/// </summary>
	private IEnumerator setUserTaskStatus(int task_id, int status, UnityAction<string> callback)
	{
		string userID = GetUserId();
		WWWForm form = new WWWForm();
		form.AddField("user_id", userID);
		form.AddField("task_id", task_id);
		form.AddField("status", status);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + setStatusURL, form))
		{
			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SET USER TASK STATUS ERROR");
				callback(string.Empty);
			}
			else
				callback(www.downloadHandler.text);
		}
	}
	#endregion

	#region API GET USER TASKS
	private Coroutine getUserTasksCoroutine;
	public void GetUserTasks(string userID, UnityAction<string> callback)
	{
		 StartCoroutine(getUserTasks(userID,callback));
	}
	/// <summary>
	/// Failure returns the literal text "error", not an empty string as the other task calls do, so
	/// callers must compare against that word.
	/// </summary>
	private IEnumerator getUserTasks(string userID, UnityAction<string> callback)
	{
		string uri = baseURL + getUserTasksURL + "?userID=" + userID;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback("error");
			}
			else
			{
				var responseText = www.downloadHandler.text;
				callback(responseText);
			}
		}
	}
	#endregion
		
	#region API GET TASK
	private Coroutine getTasksCoroutine;
	public void GetTasks(UnityAction<string> callback)
	{
		StartCoroutine(getTasks(callback));
	}
	/// <summary>
	/// Fetches the task list without a user id. Like getUserTasks, it reports failure as "error".
	/// </summary>
	private IEnumerator getTasks(UnityAction<string> callback)
	{
		string uri = baseURL + getTasksURL;		
		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback("error");
			}
			else
			{
				var responseText = www.downloadHandler.text;
				callback(responseText);
			}
		}
	}
	#endregion

	#region API GET RANKS
	[Serializable]
	public class Ranks
	{
		public Rank[] ranks;
	}
	/// <summary>
	/// A rank covers the points from points_from to points_to. config is a nested Cfg object that
	/// JsonUtility fills from a nested JSON object.
	/// </summary>
	[Serializable]
	public class Rank
	{
		public int id;
		public string name;
		public int points_from;
		public int points_to;
		public int config_id;
		public Cfg config;
	}
	private Coroutine getRanksCoroutine;
	public void GetRanks(UnityAction<Ranks> callback)
	{
		StartCoroutine(getRanks(callback));
	}
	private IEnumerator getRanks(UnityAction<Ranks> callback)
	{
		string uri = baseURL + getRanksURL;		
		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				callback(null);
			}
			else
			{
				var response = JsonUtility.FromJson<Ranks>(www.downloadHandler.text);
				callback(response);
			}
		}
	}
	#endregion

	#region API UPDATE INFO
	private Coroutine updateInfoCoroutine;
	/// <summary>
	/// Stops any earlier update that is still running before starting this one, so only the newest
	/// counts reach the log. The earlier coroutine stops quietly, with no callback.
	/// </summary>
	public void UpdateInfo(int online, int in_rooms)
	{
		if (updateInfoCoroutine != null) StopCoroutine(updateInfoCoroutine);
		updateInfoCoroutine = StartCoroutine(updateInfo(online, in_rooms));
	}

	private IEnumerator updateInfo(int online, int in_rooms)
	{
		WWWForm form = new WWWForm();
		form.AddField("online", online);
		form.AddField("in_rooms", in_rooms);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateInfoURL, form))
		{
			Debug.Log(www.uri);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SEND INFO FAILED:" + www.error);
			}
			else
			{
				Debug.Log("INFO UPDATED: " + www.downloadHandler.text);
			}
		}
	}
	#endregion

	#region API UPDATE BALANCE
	private Coroutine updateBalanceCoroutine;
	/// <summary>
	/// Sends an absolute balance for any given user id. AddToBalance, by contrast, always targets
	/// the current user and a separate URL.
	/// </summary>
	public void UpdateBalance(string userID, int balance, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(updateBalance(userID,balance, callback));
	}

	/// <summary>
	/// Chains two requests: first the addition, then, once the server has answered with user info,
	/// the transaction record. If the reply is non-null but has no userInfo, neither a retry nor a
	/// transaction follows.
	/// </summary>
	public void AddToBalance(int value,STransaction transaction, int attempt = 0)
	{
		AddToBalance(value, delegate (UserInfoContainer response)
		{
			// Only a failed request is sent again: a server that answered may have added the value already.
			if(response== null)
			{
				// Each retry passes the same value and transaction, so the transaction is posted
				// at most once, after the first successful addition.
				Retry(this, attempt, () => AddToBalance(value, transaction, attempt + 1));
			}
			else
				if (transaction != null && response.userInfo != null)
				Transaction(transaction);
		});
	}

	public void AddToBalance(int value, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(addToBalance(value, callback));
	}

	/// <summary>
	/// Posts the amount to add under the key "balance". The callback receives null on failure or
	/// the parsed container.
	/// </summary>
	private IEnumerator addToBalance(int value, UnityAction<UserInfoContainer> callback)
	{

		WWWForm form = new WWWForm();
		form.AddField("userID", GetUserId());
		form.AddField("balance", value);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + addToBalanceURL, form))
		{
			Debug.Log(www.uri);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				callback(null);
			}
			else
			{
				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(www.downloadHandler.text);
				callback(response);
			}
		}
	}

	/// <summary>
	/// On success the reply is logged and then parsed. On failure, callers get null.
	/// </summary>
	private IEnumerator updateBalance(string userID, int balance, UnityAction<UserInfoContainer> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("balance", balance);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateBalanceURL, form))
		{
			Debug.Log(www.uri);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SEND BALANCE FAILED:" + www.error);
				callback(null);
			}
			else
			{
				Debug.Log("BALANCE UPDATED: " + www.downloadHandler.text);
				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(www.downloadHandler.text);
				callback(response);
			}
		}
	}
	#endregion

	#region API UPDATE NICKNAME
	private Coroutine updateNickNameCoroutine;
	/// <summary>
	/// Only the latest nickname request is kept running. An earlier call still waiting is stopped,
	/// so rapid edits send just the last name.
	/// </summary>
	public void UpdateNickName(string userID, string nickName)
	{
		if (updateNickNameCoroutine != null) StopCoroutine(updateNickNameCoroutine);
		updateNickNameCoroutine = StartCoroutine(updateNickName(userID, nickName));
	}

	private IEnumerator updateNickName(string userID, string nickName)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("nickName", nickName);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateNickNameURL, form))
		{
			Debug.Log(www.uri);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SEND NICKNAME FAILED:" + www.error);
			}
		}
	}
	public void UpdateNickName2(string userID, string nickName, UnityAction<UnityWebRequest> callback)
	{
		StartCoroutine(updateNickName2(userID, nickName, callback));
	}

	/// <summary>
	/// The callback receives the request object itself, whatever the result, so it must check the
	/// error state. The request is disposed when the using block ends right after the callback
	/// returns, so callers must read what they need at once and not keep it.
	/// </summary>
	private IEnumerator updateNickName2(string userID, string nickName, UnityAction<UnityWebRequest> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("nickName", nickName);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + updateNickNameURL, form))
		{
			Debug.Log(www.uri);
			yield return www.SendWebRequest();
			callback(www);
		}
	}
#endregion

	#region API SET GYROSCOPE
	private Coroutine setGyroscopeCoroutine;
	/// <summary>
	/// Keeps only the newest gyroscope setting in flight. Failures are logged and not reported to
	/// the caller.
	/// </summary>
	public void SetGyroscope(string userID, int gyro)
	{
		if (setGyroscopeCoroutine != null) StopCoroutine(setGyroscopeCoroutine);
		setGyroscopeCoroutine = StartCoroutine(setGyroscope(userID, gyro));
	}

	private IEnumerator setGyroscope(string userID, int gyro)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);
		form.AddField("gyroscope", gyro);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + setGyroscopeURL, form))
		{
			Debug.Log(www.uri);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log("SEND GYRO INFO FAILED:" + www.error);
			}
		}
	}
	#endregion

	#region API GET CONFIGS
	/// <summary>
	/// Match settings as delivered by the server. JsonUtility needs each field name to match its
	/// JSON key.
	/// </summary>
	[Serializable]
	public class Cfg
	{
		public int id;
		public string name;
		public int match_time;
		public int p1;
		public int p2;
		public int bot_time0;
		public int bot_time1;
		public int bot_time2;
		public int bot_caught1;
		public int bot_caught2;
		public int time_cover;
		public int time_p1;
		public int time_p2;
	}

	[Serializable]
	public class CfgContainer
	{
		public Cfg[] configs;
	}
	public void GetConfigs(UnityAction<CfgContainer> callback)
	{
		StartCoroutine(getConfigs(callback));
	}
	/// <summary>
	/// Returns the parsed list of configs, or null after logging the error.
	/// </summary>
	private IEnumerator getConfigs(UnityAction<CfgContainer> callback)
	{
		string uri = baseURL + getConfigsURL;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				CfgContainer response = JsonUtility.FromJson<CfgContainer>(responseText);
				callback(response);
			}
		}
	}

	#endregion

	#region API SET RECORDS
	[Serializable]
	public class UserInfo
	{
		public string user_id;
		/// <summary>
		/// The server sends this flag as an integer. Only the value 1 marks a bot.
		/// </summary>
		public int isBot = 0; //1 - is bot, 0 - user
		public string nickName;
		public int totalGames;
		public int totalgames_real;
		public int catchedFixies;
		public int wins;
		public int defeats;
		public int draws;
		public int totalScore;
		public int avatar;
		public int balance;
		public int gyroscope;
		public int p1;
		public int p2;

		public bool IsBot()
		{
			// Any value other than 1, for example 2, counts as a user.
			return isBot == 1;
		}
	}

	[Serializable]
	public class UserInfoContainer
	{
		/// <summary>
		/// Failure replies may still parse into this class, leaving userInfo null. That is why
		/// callers such as UpdateRealGames check userInfo as well as the container.
		/// </summary>
		public UserInfo userInfo;
		public string status;
		public string message;
	}

	/// <summary>
	/// Posts a score for the current user and returns the parsed container, or null after logging
	/// the error.
	/// </summary>
	private IEnumerator setRecord(int value, UnityAction<UserInfoContainer> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", GetUserId());
		form.AddField("score", value);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + setRecordURL, form))
		{
			Debug.Log(www.uri);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(responseText);
				callback(response);
			}
		}
	}
	#endregion

	#region API WIN/LOSE/DRAW/CATCH

	[Serializable]
	public class BotsInfoContainer
	{
		public UserInfo[] bots;
	}
	[Serializable]
	public class UsersInfoContainer
	{
		public UserInfo[] users;
	}
	
	/// <summary>
	/// The callback gets the userID back as its second argument, so one handler can match replies
	/// to players when several are in flight.
	/// </summary>
	public void Draw(string userID, UnityAction<UserInfoContainer, string> callback)
	{
		StartCoroutine(draw(userID, callback));
	}
	private IEnumerator draw(string userID, UnityAction<UserInfoContainer, string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + drawURL, form))
		{
			Debug.Log(www.url);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null, userID);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(responseText);
				callback(response, userID);
			}
		}
	}
	#region C A T C H
	/// <summary>
	/// Both events start with an empty handler, so raising them never throws when no one has
	/// subscribed.
	/// </summary>
	public event UnityAction<UserInfo> OnSendCatch = delegate (UserInfo userInfo) { };
	public event UnityAction OnSendCatchFailed = delegate () { };
	private Coroutine sendCatchCoroutine;
	/// <summary>
	/// A new catch stops the previous one, and the stopped request raises neither event.
	/// </summary>
	public void Catch(string userID)
	{
		if (sendCatchCoroutine != null) StopCoroutine(sendCatchCoroutine);
		sendCatchCoroutine = StartCoroutine(_catch(userID));
	}
	private IEnumerator _catch(string userID)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + catchURL, form))
		{
			Debug.Log(www.url);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				OnSendCatchFailed();
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				// Unlike the other results, this reply is parsed as a bare UserInfo rather than a
				// container. A null result is reported through the failure event.
				UserInfo response = JsonUtility.FromJson<UserInfo>(responseText);
				if (response == null)            
					OnSendCatchFailed();
				else
					OnSendCatch(response);
			}
		}
	}

	#endregion
	private Coroutine sendWinCoroutine;
	public void Win(string userID, UnityAction<UserInfoContainer, string> callback)
	{
		StartCoroutine(win(userID, callback));
	}
	/// <summary>
	/// Works like draw but posts to winURL. Callers get null plus the userID on failure.
	/// </summary>
	private IEnumerator win(string userID, UnityAction<UserInfoContainer, string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + winURL, form))
		{
			Debug.Log(www.url);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null, userID);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(responseText);
				callback(response, userID);
			}
		}
	}

	public void Defeat(string userID, UnityAction<UserInfoContainer, string> callback)
	{
		StartCoroutine(defeat(userID, callback));
	}
	/// <summary>
	/// Works like win, posting to defeatURL.
	/// </summary>
	private IEnumerator defeat(string userID, UnityAction<UserInfoContainer, string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", userID);

		using (UnityWebRequest www = UnityWebRequest.Post(baseURL + defeatURL, form))
		{
			Debug.Log(www.url);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null, userID);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(responseText);
				callback(response, userID);
			}
		}
	}

	public void GetAllUsersInfo(UnityAction<UsersInfoContainer> callback)
	{
		StartCoroutine(getAllUsers(callback));
	}
	public void GetBot(UnityAction<BotsInfoContainer> callback)
	{
		StartCoroutine(getBot(callback));
	}

	/// <summary>
	/// Parses the reply into an array of bot UserInfo records, or passes null after logging the
	/// error.
	/// </summary>
	private IEnumerator getBot(UnityAction<BotsInfoContainer> callback)
	{
		string uri = baseURL + getBotURL;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				BotsInfoContainer response = JsonUtility.FromJson<BotsInfoContainer>(responseText);
				callback(response);
			}
		}
	}
	/// <summary>
	/// Fetches every user into UsersInfoContainer, or passes null on failure.
	/// </summary>
	private IEnumerator getAllUsers(UnityAction<UsersInfoContainer> callback)
	{
		string uri = baseURL + getAllUsersURL;
		Debug.Log(uri);

		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				Debug.Log(www.error);
				callback(null);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				Debug.Log(responseText);

				UsersInfoContainer response = JsonUtility.FromJson<UsersInfoContainer>(responseText);
				callback(response);
			}
		}
	}

	/// <summary>
	/// This is the shared read that UpdateRealGames and GetPomogators build on. The id travels in
	/// the query string.
	/// </summary>
	public void GetUserInfo(string userID, UnityAction<UserInfoContainer> callback)
	{
		StartCoroutine(getUserInfo(userID, callback));
	}
	/// <summary>
	/// A failure passes null without logging, so callers decide whether to retry.
	/// </summary>
	private IEnumerator getUserInfo(string userID, UnityAction<UserInfoContainer> callback)
	{
		string uri = baseURL + getUserInfoURL + "?userID=" + userID;
		Debug.Log(uri);
		
		using (UnityWebRequest www = UnityWebRequest.Get(uri))
		{
			yield return www.SendWebRequest();
			
			if (www.isNetworkError || www.isHttpError)
			{
				callback(null);
			}
			else
			{
				UserInfoContainer response = JsonUtility.FromJson<UserInfoContainer>(www.downloadHandler.text);		
				callback(response);
			}
		}
	}
	#endregion

	public const string PREFS_FIRST_INIT = "first_init";
	public bool isFirstInit;
	#region BASIC

	/// <summary>
	/// Marks the first launch. If the key is missing, it is written and saved at once, so
	/// isFirstInit is true on the first launch only and false on every later one.
	/// </summary>
	private void Awake()
	{
		if (PlayerPrefs.HasKey(PREFS_FIRST_INIT)) {
			isFirstInit = false;
			return;
		}
		PlayerPrefs.SetInt(PREFS_FIRST_INIT, 1);
		PlayerPrefs.Save();
		isFirstInit = true;
	}
	private void Start()
	{
		// Starts in-app purchasing setup once this component starts. DebugProducts waits for this
		// setup to finish.
		InAppPurchasing.InitializePurchasing();
	}
	public void DebugProducts()
	{
		StartCoroutine(debugProducts());
	}
	/// <summary>
	/// DEBUG ONLY
	/// </summary>
	private IEnumerator debugProducts()
	{
		// Checks once per frame. If purchasing never finishes initializing, the loop keeps running
		// for as long as this component lives.
		while (!InAppPurchasing.IsInitialized())
		{
			yield return null;
		}
		var products = InAppPurchasing.GetAllIAPProducts();

		Debug.Log("IN-APP PRODUCTS:");

		foreach (var product in products)
		{
			Debug.Log("Product name: " + product.Name);
		}
	}

	[Serializable]
	public struct IntAvatar
	{
		public int id;
		public Texture2D avatar;

	}
	/// <summary>
	/// Each endpoint URL is this value plus a path field, joined without any separator. Exactly one
	/// of the two must supply the slash: "api/" plus "users" gives "api/users".
	/// </summary>
	public string baseURL;
	public string getUserInfoURL;
	public string getAllUsersURL;
	public string defeatURL;
	public string catchURL;
	public string winURL;
	public string drawURL;
	public string setRecordURL;
	public string setCatchedFixiesURL;
	public string setWinsURL;
	public string setDefeatsURL;
	public string setDrawsURL;
	public string setTotalGamesURL;
	public string getConfigsURL;
	public string setGyroscopeURL;
	public string updateNickNameURL;
	public string updateBalanceURL;
	public string updateInfoURL;
	public string getRanksURL;
	public string getTasksURL;
	public string getUserTasksURL;
	public string setStatusURL;
	public string setTaskCountURL;
	public string setPublicURL;
	public string getServerTimeURL;
	public string updateRealGamesURL;
	public string registryURL;
	public string transactionURL;
	public string getVersionURL;
	public string getAvatarsURL;
	public string getBotURL;
	public string setAvatarURL;
	public string addToBalanceURL;

	[Space]
	[Header("Помогаторы")]
    public string updateP1URL;
    public string updateP2URL;
	/// <summary>
	/// The last fallback id in GetUserId, used when no user is signed in and the fake-player path
	/// is not taken.
	/// </summary>
	public string editor_user_id;

	public UserInfoContainer lastUserInfoReceived;
	public UsersInfoContainer lastUserInfoContainerReceived;
	public Texture2D[] intAvatars;

	/// <summary>
	/// Protected so other classes cannot create the manager with new. Other code reaches it as a
	/// component through the singleton base.
	/// </summary>
	protected APIManager() { }
	#endregion
}

/*
 * Drives a simulated opponent. Start fetches a bot profile from the server into botId, botName,
 * botScore and botAvatar. Initialize disconnects Photon and puts the bot's name and avatar on the
 * waiting view. It also derives a rank and star fill from the bot's score, starts the waiting
 * timer and draws the first catch delay. While the bot is initialized and the catch view is
 * presented, Update counts up to that delay. It then makes the first active catch item play the
 * enemy catch animation, raises the enemy score in catchManager, reports the catch for botId and
 * draws a new delay. Stop ends this loop.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class BotBehaviour : MonoBehaviour
{
	[Header("Initialization")]
	[Space]
	public bool isInitialized;

	public bool allowInitialization;

	public bool AllowInitialization
	{

		set
		{
			this.allowInitialization = value;
		}
		get
		{
			return this.allowInitialization;
		}
	}

	[Header("Bot Info")]
	[Space]
	public string botId;

	public string botName;

	public int botScore;

	public Texture2D botAvatar;
	public IUserProfile avatarGiver;

	public int catchCount;

	public int rankIdx;

	public float starsFill;

	[Header("Timers")]
	[Space]
	public float waitTimer;
	public float waitFinish;

	public float catchTimer;
	public float catchFinish;

	/// <summary>
	/// Each is a (min, max) range in seconds, and Random.Range draws between x and y.
	/// </summary>
	public Vector2 timeToWait;
	public Vector2 timeToCatch;

	[Header("Members")]
	[Space]
	public WaitingForGameView waitingForGameView;
	public CatchView catchView;
	public CatchManager catchManager;

	private Coroutine loadAvatarCoroutine;

	private void Awake()
	{
		
	}

	public void UpdateBot(int attempt = 0)
	{
		// Retries a few times after a delay until at least one bot arrives; only the first entry
		// is used.
		Singleton<APIManager>.Instance.GetBot ( ( APIManager.BotsInfoContainer response ) => 
			{
				if (response == null || response.bots == null || response.bots.Length == 0 )
				{
					Singleton<APIManager>.Instance.Retry(this, attempt, () => UpdateBot(attempt + 1));
					return;
				}

				APIManager.UserInfo ui = response.bots [0];

				botId = ui.user_id;
				botName = ui.nickName;
				botScore = ui.totalScore;

				// Clamp keeps the index inside intAvatars: server avatar 1 maps to index 0, and 0
				// or an over-large number falls back to the first or last texture.
				int avatarIdx = Mathf.Clamp ( ui.avatar - 1, 0, Singleton<APIManager>.Instance.intAvatars.Length - 1 );
				Texture2D newTexture = Singleton<APIManager>.Instance.intAvatars [avatarIdx];

				// A null texture keeps whatever botAvatar already held.
				if (newTexture != null) {
					botAvatar = newTexture;
				}

			}
		);
	}

	/// <summary>
	/// Sorts all users into bots and humans and picks one random bot. With no bots it uses
	/// "bot_ghost" and score 0, and botAvatar stays null. An empty reply re-requests at once, with
	/// no delay.
	/// </summary>
	void OnReceiveAllUserInfo( APIManager.UsersInfoContainer response )
	{
		if (response == null || response.users == null || response.users.Length == 0 )
		{
			Debug.Log ("getallusers_04");
			Singleton<APIManager>.Instance.GetAllUsersInfo (OnReceiveAllUserInfo);
			return;
		}

		botAvatar = null;
		avatarGiver = null;

		List<APIManager.UserInfo> bots = new List<APIManager.UserInfo> ();
		List<APIManager.UserInfo> humans = new List<APIManager.UserInfo> ();

		foreach (APIManager.UserInfo ui in response.users) {

			if (ui.IsBot ()) {
				bots.Add (ui);
			} else {
				humans.Add (ui);
			}
		}

		// The integer Random.Range excludes its max, so the index lies in 0..Count-1. With Count 0
		// it returns 0, which the Count checks below never use to index.
		int botIdx = UnityEngine.Random.Range (0,bots.Count);
		int humanIdx = UnityEngine.Random.Range (0,humans.Count);

		botId = bots.Count > 0? bots [botIdx].user_id : "bot_ghost";
		botName = bots.Count > 0? bots [botIdx].nickName : "bot_ghost";
		botScore = bots.Count > 0? bots [botIdx].totalScore : 0;

		if (bots.Count == 0) {
			return;
		}

		Texture2D newTexture = Singleton<APIManager>.Instance.intAvatars [bots[botIdx].avatar-1];

		if (newTexture != null) {
			botAvatar = newTexture;
		}
	}

	private void GoogleUserLoaded(IUserProfile[] profiles)
	{
		if (profiles == null || profiles.Length == 0)
		{
			return;
		}

		avatarGiver = profiles[0];

		// Stopping the earlier wait keeps only one loadAvatar running if profiles arrive again.
		if (loadAvatarCoroutine != null)
		{
			StopCoroutine (loadAvatarCoroutine);
			loadAvatarCoroutine = null;
		}

		loadAvatarCoroutine = StartCoroutine (loadAvatar ());
	}

	/// <summary>
	/// Polls once per frame until a profile is set and its image has loaded, then uses that image
	/// as botAvatar.
	/// </summary>
	private IEnumerator loadAvatar ()
	{
		while (avatarGiver == null)
		{
			yield return null;
		}
		while (avatarGiver.image == null)
		{
			yield return null;
		}

		botAvatar = avatarGiver.image;
	}

	private IEnumerator loadAvatarURL (string url)
	{
		UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
		yield return request.SendWebRequest();

		if (request.isNetworkError || request.isHttpError) {
			Debug.Log (request.error);
		} else {
			botAvatar = ((DownloadHandlerTexture)request.downloadHandler).texture;
		}
	}

	public void Initialize()
	{
		isInitialized = true;

		PhotonNetwork.Disconnect();

		catchCount = 0;

		if (botAvatar != null) {
			waitingForGameView.m_enemyAvatar.texture = botAvatar;
		}

		PhotonSingleton<PhotonManager>.Instance.lastEnemyName = botName;
		waitingForGameView._enemyText.SetText( botName );

		// Example: GetUserRankIdx returns 2 and rankTable has 10 entries, so rankIdx is 3 and
		// starsFill is 0.3.
		rankIdx = Singleton<RankManager>.Instance.GetUserRankIdx(botScore)+1;
		starsFill = (float)rankIdx / (float)Singleton<RankManager>.Instance.rankTable.Length;

		waitingForGameView.StartTimer();

		ResetCatchFinish();

		// Zeroing the timer makes the first bot catch come catchFinish seconds after Initialize.
		catchTimer = 0f;
	}

	public float ResetCatchFinish()
	{
		catchFinish = UnityEngine.Random.Range( timeToCatch.x, timeToCatch.y );

		return catchFinish;
	}

	public void Stop()
	{
		this.isInitialized = false;
	}

	void Start()
	{
		Debug.Log ("getallusers_03");
		UpdateBot ();
	}

	void Update()
	{
		if ( !this.isInitialized ) return;
		// Time spent while the catch view is hidden does not count towards the next catch.
		if ( !catchView.IsPresented ) return;

		catchTimer += Time.deltaTime;

		// Example: with timeToCatch (2, 5) the draw gives 3.4, so after 3.4 presented seconds the
		// bot catches once. The timer resets even when no item is active, and then nothing is
		// counted.
		if ( catchTimer > catchFinish )
		{
			this.ResetCatchFinish();
			this.catchTimer = 0f;

			foreach (CatchItem ci in this.catchManager.m_CatchItems )
			{
				if ( ci.gameObject.activeSelf )
				{
					ci.RemoteEnemyStartCatchAnimation();
					this.catchCount++;

					// lastEnemyScore mirrors catchCount, so it counts the bot's catches, one per
					// item.
					this.catchManager.lastEnemyScore = this.catchCount;

					Singleton<APIManager>.Instance.Catch (this.botId);

					break;
				}
			}
		}
	}
}

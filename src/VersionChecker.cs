using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VersionChecker : MonoBehaviour
{
	public float delay; // Время ожидания первого запроса
	private float timer;
	private int attempt;

	/// <summary>
	/// Объект с анимациями
	/// </summary>
	public Animator animator;

	void Start()
	{
		StartCoroutine(check());
	}

	public void UpdateApp()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game.HideGame");
	}

	/// <summary>
	/// Waits delay seconds of frame time before the first request. A delay of 0 or less starts it
	/// at once.
	/// </summary>
	IEnumerator check()
	{
		timer = 0;
		while (timer < delay)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		Check();
	}

	public void Check()
	{
		Singleton<APIManager>.Instance.GetVersion(check_callback);
	}

	private void check_callback(APIManager.VersionsCollection version)
	{
		// Если запрос провалился, спрашиваем еще раз, с паузой и не больше APIManager.RETRY_LIMIT раз подряд
		if (version == null || version.versions == null || version.versions.Length == 0)
		{
			// attempt is a field because Check takes no argument; it goes to 0 once Retry returns
			// false or a reply succeeds.
			attempt = Singleton<APIManager>.Instance.Retry(this, attempt, Check) ? attempt + 1 : 0;

			return;
		}
		attempt = 0;

		// Текущая версия приложения
		string currentVersion = Application.version;
		Debug.Log("AppVer: " + currentVersion);

		// Перебираем версии с сервера
		foreach (APIManager.Version v in version.versions)
		{
			// Если версия с сервера и текущая версии приложения совпадают, то не делаем ничего
			if (v.version == currentVersion)
			{
				return;
			}
		}

		// Отображаем меню "обновить"
		animator.SetBool("show", true);		
	}
}

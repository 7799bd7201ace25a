using UnityEngine;
using UnityEngine.UI;

public class UISetAvatar : MonoBehaviour
{
	public Animator waitingView;
	public InfoBar infoBar;
	public RawImage avatarImage;

	private int attempt;

	void Start()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(SetAvatar);
		}
	}

	public void SetAvatar()
	{
		// The avatar number is read from this object's name, so each avatar button must be named
		// with a plain integer, or int.Parse throws.
		int avatarId = int.Parse(gameObject.name);

		// Показываем экран ожидания
		waitingView.SetBool("show", true);

		// Отправляем запрос
		Singleton<APIManager>.Instance.SetAvatar(avatarId, (response) =>
		{
			// Если запрос провалился, то пробуем отправить запрос еще раз
			if (response == null || response.userInfo == null)
			{
				waitingView.SetBool("show", false);

				// Запрашиваем еще раз, с паузой и не больше APIManager.RETRY_LIMIT раз подряд
				attempt = Singleton<APIManager>.Instance.Retry(this, attempt, SetAvatar) ? attempt + 1 : 0;

				return;
			}
			attempt = 0;

			// Прячем экран ожидания
			waitingView.SetBool("show", false);

			// Avatar numbers start at 1, so avatar 1 uses element 0.
			Texture2D tex = Singleton<APIManager>.Instance.intAvatars[response.userInfo.avatar - 1];

			avatarImage.texture = tex;
			infoBar.playerAvatar.texture = tex;
		});
	}
}

/*
 * Draws one task row. SetInfo picks completed or active colours, the checkmark and the coin
 * sprites from the user task's status, and fills in the texts. It then either shows the stars
 * panel for event type 9 or animates the progress bar through Animate. Animate keeps a single
 * running coroutine, which sweeps the fill and the "count/final" label from zero up to the user
 * task's count over one second.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITaskProgressItem : MonoBehaviour
{
	public Color colorComplete;
	public Color colorActive;

	public Graphic[] targetGraphics;
	public GameObject checkmark;
	public TextMeshProUGUI descr;
	public Image progress;
	public TextMeshProUGUI progressValue;
	public TextMeshProUGUI reward;
	public GameObject progressObj;
	public StarsPanel starsPanel;

	public Image coinImg;
	public Sprite coinCol;
	public Sprite coinBW;

	public Image coinConImg;
	public Sprite coinConCol;
	public Sprite coinConBW;

	/// <summary>
	/// Handle of the running sweep, so a new Animate call can stop the old one instead of leaving
	/// two coroutines writing the same fill and label.
	/// </summary>
	private Coroutine animateCoroutine;

	public void Animate(UserTasksManager.Task task, UserTasksManager.UserTask userTask)
	{
		if (animateCoroutine != null)
		{
			StopCoroutine(animateCoroutine);
			animateCoroutine = null;
		}

		animateCoroutine = StartCoroutine(animate(task, userTask));
	}

	IEnumerator animate(UserTasksManager.Task task, UserTasksManager.UserTask userTask)
	{
		float time = 0;
		float duration = 1.0f;
		// Example: count 3 of final_count 5 gives 0.6; halfway (t 0.5) the fill is 0.3 and the
		// label reads 1/5, because 1.5 is truncated by the int cast.
		float targetFill = (float)userTask.count / task.final_count;
		while (time <= duration)
		{
			float t = time / duration;
			progress.fillAmount = Mathf.Lerp(0f, targetFill, t);

			int shownCount = (int)Mathf.Lerp(0, userTask.count, t);

			progressValue.text = shownCount.ToString() + "/" + task.final_count.ToString();

			time += Time.deltaTime;
			yield return null;
		}

		// The last loop frame can end with t below 1, so the exact final fill and label are
		// written once the loop ends.
		progress.fillAmount = targetFill;
		progressValue.text = userTask.count.ToString() + "/" + task.final_count.ToString();
	}

	public void SetInfo(UserTasksManager.Task task, UserTasksManager.UserTask userTask)
	{
		if (task == null && userTask == null)
		{
			return;
		}

		if (userTask.status == 1)
		{
			for (int i = 0; i < targetGraphics.Length; i++)
			{
				targetGraphics[i].color = colorComplete;
			}

			checkmark.SetActive(true);
			progressValue.gameObject.SetActive(false);

			coinImg.sprite = coinBW;
			coinConImg.sprite = coinConBW;
		}
		else
		{
			for (int i = 0; i < targetGraphics.Length; i++)
			{
				targetGraphics[i].color = colorActive;
			}

			progressValue.gameObject.SetActive(true);
			checkmark.SetActive(false);

			coinImg.sprite = coinCol;
			coinConImg.sprite = coinConCol;
		}

		Localization.CustomText(descr, task.description_ru, task.description_eng, task.description_chn);
		progress.fillAmount = (float)userTask.count / task.final_count;
		progressValue.text = userTask.count.ToString() + "/" + task.final_count.ToString();
		reward.text = "+" + task.reward.ToString();

		if (task.event_type == 9)
		{
			progressObj.SetActive(false);
			starsPanel.gameObject.SetActive(true);

			starsPanel.Animate();
		}
		else
		{
			progressObj.SetActive(true);
			starsPanel.gameObject.SetActive(false);

			Animate(task, userTask);
		}
	}
}

/*
 * Keeps up to three active tasks, one each for complexity 1, 2 and 3, each paired with the
 * player's progress record. SetupCards downloads the task list; setupCardsForTasks then downloads
 * the player's records, drops hidden ones, fills each slot from an existing record or publishes
 * the first free task of that complexity, and raises onTasksCount with the number still
 * unfinished. SendEvent needs playableEvents set by a GameMode method first; it advances matching
 * slots, marks them complete, adds to rewardReserve, claims the reward and sends count and status
 * to the server.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using EasyMobile;
using UnityEngine.UI;

public class UserTasksManager : Singleton<UserTasksManager>
{
	/// <summary>
	/// Each slot pairs a Task with its UserTask; a slot stays null when no task of that complexity
	/// is available.
	/// </summary>
	public Task taskLow;
	public Task taskMiddle;
	public Task taskHard;

	public UserTask userTaskLow;
	public UserTask userTaskMiddle;
	public UserTask userTaskHard;

	/// <summary>
	/// A struct held in a field, so rewardReserve.count++ changes the manager's own copy; a copy
	/// taken into a local would not. It collects how many tasks were completed and the sum of their
	/// rewards until Clear.
	/// </summary>
	public RewardReserve rewardReserve;

	public List<int> playableEvents;
	public string gameMode; // training, friend, random

	/// <summary>
	/// Kept so setupCardsForTasks can be rerun without downloading the task list again.
	/// </summary>
	public TaskCollection lastReceivedTasks;

	public event UnityEngine.Events.UnityAction<int> onTasksCount = (a) => { };
	public event UnityEngine.Events.UnityAction onRewarded = () => { };

	protected UserTasksManager()
	{
		
	}

	public void GameModeTraining()
	{
		gameMode = "training";

		playableEvents = new List<int>();
		playableEvents.Add(1); // TRAINING
		playableEvents.Add(4); // TRAINING >
		playableEvents.Add(9); // TRAINING ~
	}

	public void GameModeRandom()
	{
		gameMode = "random";

		playableEvents = new List<int>();
		playableEvents.Add(2); // RANDOM
		playableEvents.Add(5); // RANDOM Win
		playableEvents.Add(7); // RANDOM ?
		playableEvents.Add(9); // RANDOM ~
	}

	public void GameModeFriend()
	{
		gameMode = "friend";

		playableEvents = new List<int>();
		playableEvents.Add(3); // FRIEND
		playableEvents.Add(6); // FRIEND Win
		playableEvents.Add(8); // FRIEND ?
		playableEvents.Add(9); // FRIEND ~
	}

	public struct RewardReserve
	{
		public int count;
		public int reward;

		public void Clear()
		{
			count = 0;
			reward = 0;
		}
	}

	[Serializable]
	public class UserTask
	{
		public int id;
		public string user_id;
		public int task_id;
		public int status; // 0 in progress, 1 complete
		public int isPublic;
		public string public_date;
		public int count;
		


		/// <summary>
		/// Not in the server reply; linked after parsing by matching task_id to Task.id.
		/// </summary>
		public Task task;
	}

	[Serializable]
	public class UserTaskCollection
	{
		public UserTask[] tasks;
	}

	[Serializable]
	public class Task
	{
		public int id;
		public int complexity; // 1 low, 2 mid, 3 hard
		public string description_ru;
		public string description_eng;
		public string description_chn;
		public int reward;
		/// <summary>
		/// Filled from the JSON key "event", renamed before parsing, since event is a C# keyword
		/// and cannot be a plain field name.
		/// </summary>
		public int event_type;
		public int final_count;
	}

	[Serializable]
	public class TaskCollection
	{
		public Task[] tasks;
	}

	public void ClearTasks()
	{
		// SetupCards calls this first, so the slots stay empty until the replies arrive, and stay
		// empty if a request fails.
		taskLow = null;
		taskMiddle = null;
		taskHard = null;

		userTaskLow = null;
		userTaskMiddle = null;
		userTaskHard = null;
	}

	public void SetupCards(int attempt = 0)
	{
		// Clear
		ClearTasks();

		// Show loading
		PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", true);

		// Request tasks
		Singleton<APIManager>.Instance.GetTasks((string json) =>
		{
			PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", false);

			// An "error" reply or an empty body counts as failure; the whole setup is asked again
			// with the next attempt number.
			if (json == "error" || string.IsNullOrEmpty(json))
			{
				Singleton<APIManager>.Instance.Retry(this, attempt, () => SetupCards(attempt + 1));

				return;
			}

			TaskCollection tasks = JsonUtility.FromJson<TaskCollection>(json.Replace("\"event\"", "\"event_type\""));
			lastReceivedTasks = tasks;

			// Setup cards
			setupCardsForTasks(tasks, attempt);
		});
	}

	private void setupCardsForTasks(TaskCollection tasks, int attempt = 0)
	{
		// If tasks empty
		if (tasks == null || tasks.tasks == null || tasks.tasks.Length == 0)
		{
			// No tasks at all: the count is reported as zero and the player's records are not
			// requested.
			onTasksCount(0);

			return;
		}

		// Show loading
		PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", true);

		// Request user tasks
		string uid = Singleton<APIManager>.Instance.GetUserId();
		Singleton<APIManager>.Instance.GetUserTasks(uid, (string json) =>
		{
			PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", false);

			json = json.Replace("\"public\"", "\"isPublic\"");
			UserTaskCollection userTasks = null;
			try
			{
				userTasks = JsonUtility.FromJson<UserTaskCollection>(json);
			}
			catch
			{
				// A parse error is handled like a failed request.
				userTasks = null;
			}


			// A failed or unreadable reply is not an empty list: the cards are asked for again
			if (userTasks == null)
			{
				Singleton<APIManager>.Instance.Retry(this, attempt, () => SetupCards(attempt + 1));
				return;
			}

			if (userTasks.tasks == null)
			{
				// A missing array means the player has no records yet, so every slot gets a fresh
				// task below.
				userTasks.tasks = new UserTask[0];
			}

			// Work with user tasks
			List<Task> tasks_all = tasks.tasks.ToList<Task>();
			List<UserTask> userTasks_all = userTasks.tasks.ToList<UserTask>();
			List<int> toRemove = new List<int>();

			// A record with isPublic 0 takes its task out of play: the task and every record with
			// that task id are removed, so a hidden record for task 7 means task 7 fills no slot.
			foreach (UserTask ut in userTasks.tasks)
			{
				if (ut.isPublic == 0)
				{
					toRemove.Add(ut.task_id);
				}
			}

			foreach (int taskToRemove in toRemove)
			{
				tasks_all.RemoveAll((Task item) => item.id == taskToRemove);
				userTasks_all.RemoveAll((UserTask item) => item.task_id == taskToRemove);
            }

			List<Task> tasks_low = new List<Task>();
			List<Task> tasks_middle = new List<Task>();
			List<Task> tasks_hard = new List<Task>();

			// Complexities other than 1, 2 and 3 go into no list and are never offered as new
			// tasks.
			foreach (Task t in tasks_all)
			{
				if (t.complexity == 1)
				{
					tasks_low.Add(t);
				}
				else if (t.complexity == 2)
				{
					tasks_middle.Add(t);
				}
				else if (t.complexity == 3)
				{
					tasks_hard.Add(t);
				}
			}

			foreach (UserTask ut in userTasks_all)
			{
				foreach (Task t in tasks_all)
				{
					if (ut.task_id == t.id)
					{
						ut.task = t;
					}
				}
			}

			// A user task whose task is not in the list has nothing to show
			userTasks_all.RemoveAll((UserTask item) => item.task == null);
			// The sort is stable, so within one complexity the server's order is kept and the
			// search loops below pick the first record in that order.
			userTasks_all = userTasks_all.OrderBy(u => u.task.complexity).ToList();

			// Low
			int lowIndex = -1;
			for (int i = 0; i < userTasks_all.Count; i++)
			{
				if (userTasks_all[i].task.complexity == 1)
				{
					lowIndex = i;
					break;
				}
			}

			// The player has no low record: the first low task is published on the server and a
			// local record with count 0 and status 0 is made for it. Middle and hard repeat these
			// steps.
			if (lowIndex == -1)
			{
				if (tasks_low.Count != 0)
				{
					taskLow = tasks_low[0];

					Singleton<APIManager>.Instance.SetPublic(taskLow.id, 1, (string response) => { });

					UserTask ut = new UserTask()
					{
						count = 0,
						id = 0,
						isPublic = 1,
						status = 0,
						task = taskLow,
						task_id = taskLow.id,
						user_id = Singleton<APIManager>.Instance.GetUserId()
					};

					userTaskLow = ut;
				}
			}
			else
			{
				// An existing record wins over the task list, so a completed record still fills
				// its slot, with status 1.
				taskLow = userTasks_all[lowIndex].task;
				userTaskLow = userTasks_all[lowIndex];
			}

			// Middle
			int middleIndex = -1;
			for (int i = 0; i < userTasks_all.Count; i++)
			{
				if (userTasks_all[i].task.complexity == 2)
				{
					middleIndex = i;
					break;
				}
			}

			if (middleIndex == -1)
			{
				if (tasks_middle.Count != 0)
				{
					taskMiddle = tasks_middle[0];

					Singleton<APIManager>.Instance.SetPublic(taskMiddle.id, 1, (string response) => { });

					UserTask ut = new UserTask()
					{
						count = 0,
						id = 0,
						isPublic = 1,
						status = 0,
						task = taskMiddle,
						task_id = taskMiddle.id,
						user_id = Singleton<APIManager>.Instance.GetUserId()
					};

					userTaskMiddle = ut;
				}
			}
			else
			{
				taskMiddle = userTasks_all[middleIndex].task;
				userTaskMiddle = userTasks_all[middleIndex];
			}

			// Hard
			int hardIndex = -1;
			for (int i = 0; i < userTasks_all.Count; i++)
			{
				if (userTasks_all[i].task.complexity == 3)
				{
					hardIndex = i;
					break;
				}
			}

			if (hardIndex == -1)
			{
				if (tasks_hard.Count != 0)
				{
					taskHard = tasks_hard[0];

					Singleton<APIManager>.Instance.SetPublic(taskHard.id, 1, (string response) => { });

					UserTask ut = new UserTask()
					{
						count = 0,
						id = 0,
						isPublic = 1,
						status = 0,
						task = taskHard,
						task_id = taskHard.id,
						user_id = Singleton<APIManager>.Instance.GetUserId()
					};

					userTaskHard = ut;
				}
			}
			else
			{
				taskHard = userTasks_all[hardIndex].task;
				userTaskHard = userTasks_all[hardIndex];
			}

			// Counts filled slots not yet complete; for example, low complete, middle in progress
			// and no hard task gives 1.
			int tasksCount = 0;

			if (taskLow != null && userTaskLow.status != 1)
			{
				tasksCount++;
			}
			if (taskMiddle != null && userTaskMiddle.status != 1)
			{
				tasksCount++;
			}
			if (taskHard != null && userTaskHard.status != 1)
			{
				tasksCount++;
			}

			if (onTasksCount != null)
			{
				onTasksCount(tasksCount);
			}
		});
	}

	/// <summary>
	/// The user info request only checks that the server answers; on failure the whole claim is
	/// retried with the next attempt number, and on success the amount and task id go with the
	/// balance update.
	/// </summary>
	public void GetReward(int value, int task_id, int attempt = 0)
	{
		Debug.Log("UserTasksManager:GetReward:GetUserInfo");

		// Пробуем забрать награду
		string uid = Singleton<APIManager>.Instance.GetUserId();
		Singleton<APIManager>.Instance.GetUserInfo(uid, (APIManager.UserInfoContainer response) =>
		{
			Debug.Log("UserTasksManager:GetReward:GetUserInfo:Callback");

			// Если запрос провалился
			if (response == null || response.userInfo == null)
			{
				// Отправляем запрос еще раз
				Singleton<APIManager>.Instance.Retry(this, attempt, () => GetReward(value, task_id, attempt + 1));

				return;
			}

			Debug.Log("UserTasksManager:GetReward:UpdateBalance");

			// Обновляем баланс
			Singleton<APIManager>.Instance.AddToBalance(value, new APIManager.STransaction(1, value, 1, 0, task_id));
		});
	}

	public void FirstPlayWithFriend(int attempt = 0)
	{
		// The key is saved only once the bonus is paid, so it is paid at most once.
		if (PlayerPrefs.HasKey("first_play_with_friend"))
		{
			return;
		}

		// Пробуем забрать награду
		string uid = Singleton<APIManager>.Instance.GetUserId();
		Singleton<APIManager>.Instance.GetUserInfo(uid, (APIManager.UserInfoContainer response) =>
		{
			if (response != null && response.userInfo != null && !string.IsNullOrEmpty(response.userInfo.user_id))
			{
				// With no saved first start date the default is now, giving an elapsed time of
				// zero. If parsing fails, TryParseExact sets firstStart2 to DateTime.MinValue, so
				// the elapsed time is huge and no bonus is paid.
				string firstStart = PlayerPrefs.GetString("PREFS_FIRST_START_DATE", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
				DateTime firstStart2 = DateTime.Now;
				DateTime.TryParseExact(firstStart, "dd.MM.yyyy HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out firstStart2);

				TimeSpan timeFromFirstStart = DateTime.Now - firstStart2;
				// Example: first start 23 hours ago with one finished game pays 10 and saves the
				// key; at 25 hours nothing is paid and the key stays unset, so the check runs
				// again on the next call.
				if (timeFromFirstStart.TotalHours < 24 && response.userInfo.totalGames >= 1)
				{
					Singleton<APIManager>.Instance.AddToBalance(10, new APIManager.STransaction(1, 10, 9, 0, 0));

					PlayerPrefs.SetInt("first_play_with_friend", 1);
					PlayerPrefs.Save();
				}
			}
			// Если запрос провалился
			else
			{
				// Отправляем запрос еще раз
				Singleton<APIManager>.Instance.Retry(this, attempt, () => FirstPlayWithFriend(attempt + 1));

				return;
			}
		});
	}

	public void SendEvent(int event_type, int count)
	{
		// Проверяем наличие события в списке
		if (!playableEvents.Contains(event_type))
		{
			return;
		}

		if (event_type == 3)
		{
			FirstPlayWithFriend();
		}

		// A slot moves only if it exists, has a nonzero task id, is not complete and waits for
		// this event type; one event can advance several slots that share a type.
		if (taskLow != null &&
			taskLow.id != 0 &&
			userTaskLow.status != 1 &&
			taskLow.event_type == event_type)
		{
			if (event_type == 9) // если это задание на следующую игру
			{
				// Type 9 carries a total, so it replaces the count instead of adding to it.
				userTaskLow.count = count;
			}
			else
			{
				userTaskLow.count = userTaskLow.count + count;
			}

			// Example: count 3 of final_count 5 plus an event of 2 reaches 5, so status becomes 1,
			// rewardReserve grows by one task and its reward, and the reward is claimed.
			if (userTaskLow.count >= taskLow.final_count)
			{
				userTaskLow.status = 1;
				rewardReserve.count++;
				rewardReserve.reward += taskLow.reward;

				GetReward(taskLow.reward, taskLow.id);
			}

			// Count and status are sent on every matching event, completed or not; the responses
			// are not checked.
			Singleton<APIManager>.Instance.SetCount(taskLow.id, userTaskLow.count, (string response) => { });
			Singleton<APIManager>.Instance.SetUserTaskStatus(taskLow.id, userTaskLow.status, (string response) => { });
		}

		if (taskMiddle != null &&
			taskMiddle.id != 0 &&
			userTaskMiddle.status != 1 &&
			taskMiddle.event_type == event_type)
		{
			if (event_type == 9) // если это задание на следующую игру
			{
				userTaskMiddle.count = count;
			}
			else
			{
				userTaskMiddle.count = userTaskMiddle.count + count;
			}

			if (userTaskMiddle.count >= taskMiddle.final_count)
			{
				userTaskMiddle.status = 1;
				rewardReserve.count++;
				rewardReserve.reward += taskMiddle.reward;

				GetReward(taskMiddle.reward, taskMiddle.id);
			}

			Singleton<APIManager>.Instance.SetCount(taskMiddle.id, userTaskMiddle.count, (string response) => { });
			Singleton<APIManager>.Instance.SetUserTaskStatus(taskMiddle.id, userTaskMiddle.status, (string response) => { });
		}

		if (taskHard != null &&
			taskHard.id != 0 &&
			userTaskHard.status != 1 &&
			taskHard.event_type == event_type)
		{
			if (event_type == 9) // если это задание на следующую игру
			{
				userTaskHard.count = count;
			}
			else
			{
				userTaskHard.count = userTaskHard.count + count;
			}

			if (userTaskHard.count >= taskHard.final_count)
			{
				userTaskHard.status = 1;
				rewardReserve.count++;
				rewardReserve.reward+= taskHard.reward;

				GetReward(taskHard.reward, taskHard.id);
			}

			Singleton<APIManager>.Instance.SetCount(taskHard.id, userTaskHard.count, (string response) => { Debug.Log("SET 9 TASK COUNT: " + response + " COUNT: " + userTaskHard.count.ToString()); });
			Singleton<APIManager>.Instance.SetUserTaskStatus(taskHard.id, userTaskHard.status, (string response) => { });
		}
	}

	private void getUserTasksAgainComplete(int buttonIdx)
	{
		if (buttonIdx == 0)
		{
			// Button 0 rebuilds the slots from the saved task list and only asks again for the
			// player's records; getTasksAgainComplete reruns the full SetupCards instead.
			setupCardsForTasks(lastReceivedTasks);
		}
	}

	private void getTasksAgainComplete(int buttonIdx)
	{
		if (buttonIdx == 0)
		{
			SetupCards();
		}
	}

	void Awake()
	{
		GameServices.UserLoginSucceeded += GameServices_UserLoginSucceeded;
	}

	private void GameServices_UserLoginSucceeded()
	{
		
	}

	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
}

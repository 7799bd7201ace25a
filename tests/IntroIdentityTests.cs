using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using H = GameHarness;

// The first-run intro, the guest or signed-in identity, the rename and the avatar.
[Collection("engine")]
public class IntroIdentityTests
{
    static Server.UserInfo User()
    {
        Func<Server.UserInfo> user = () => Server.StandInServer.State.GetUser(APIManager.Instance.GetUserId());
        Assert.True(H.RunUntil(() => user() != null), H.Screen());
        return user();
    }

    /// <summary>
    /// Waits for registration first, then opens the editor from the start screen's name button and
    /// waits for its panel.
    /// </summary>
    static void OpenEditor()
    {
        User();
        H.Do("click StartScreenView.OnPlayerNameClick");
        Assert.True(H.RunUntil(() => H.Screen().Contains("panel AvatarSelectView")), H.Screen());
    }

    /// <summary>
    /// Joins the non-blank lines of a file beside the test assembly with "|", forming a regex
    /// alternation; lines "Red" and "Fox" give "Red|Fox".
    /// </summary>
    static string Lines(string file)
    {
        return string.Join("|", File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, file)).Where(l => l.Trim() != ""));
    }

    [Fact]
    public void IntroEndsOnTheStartScreenAfterBothCharactersAreCaught()
    {
        // Leaving the first-init pref unset makes the intro run instead of the start screen.
        H.Launch(pastIntro: false);
        foreach (string name in new[] { "Nolik", "Simka" })
        {
            // Assigned inside the polling lambda, so once RunUntil succeeds it holds the match
            // with the character's screen coordinates.
            Match point = Match.Empty;
            Assert.True(H.RunUntil(() => (point = Regex.Match(H.Screen(), "character " + name + " at (\\d+ \\d+)")).Success), H.Screen());
            Assert.False(H.Presented("StartScreenView"));
            H.Do("tap " + point.Groups[1].Value);
        }
        Assert.True(H.RunUntil(() => H.Presented("StartScreenView")), H.Screen());
        Assert.False(UnityEngine.Object.FindObjectOfType<TutorialStage1>().isOn);
    }

    [Fact]
    public void GuestNameFromTheListsIsKeptAcrossStartsAndASignedInUserIsUsedInstead()
    {
        string data = H.NewDataFolder();
        H.Launch(data);
        string nick = User().nickName, name = APIManager.Instance.GetUserName(), id = APIManager.Instance.GetUserId();
        Assert.Equal(name, nick);
        // A guest name is a word from each list plus one to six digits; with "Red" and "Fox" it
        // could be "RedFox42".
        Assert.Matches("^(" + Lines("names_01.txt") + ")(" + Lines("names_02.txt") + ")\\d{1,6}$", name);
        Assert.Matches("^guest_\\d{20}$", id);
        // A relaunch on the same folder must bring back the same name and id, not new ones.
        H.Launch(data);
        Assert.Equal(name, APIManager.Instance.GetUserName());
        Assert.Equal(id, APIManager.Instance.GetUserId());

        // With GAME_USER set, the id becomes "user_" plus that name and the nick is the name
        // itself.
        H.Launch(user: "Olga");
        Assert.Equal("Olga", User().nickName);
        Assert.Equal("user_Olga", APIManager.Instance.GetUserId());
        // For a signed-in user the name button leads to the rating view and the avatar editor
        // stays closed.
        H.Do("click StartScreenView.OnPlayerNameClick");
        Assert.True(H.RunUntil(() => H.Presented("MainRatingView")), H.Screen());
        Assert.DoesNotContain("panel AvatarSelectView", H.Screen());
    }

    [Fact]
    public void RenameRefusesATakenNameIgnoresAnEmptyOneAndKeepsANewOne()
    {
        H.Launch();
        string old = User().nickName, fresh = "Neo" + Guid.NewGuid().ToString("N").Substring(0, 6);
        OpenEditor();
        H.Do("click AvatarSelectView.onUserNameClick");
        H.Do("type Anna");
        H.Do("click AvatarSelectView.onOKClick");
        Assert.True(H.RunUntil(() => H.Screen().Contains("popup nameUsedView")), H.Screen());
        Assert.Contains("NameInput: [Anna]", H.Screen());
        Assert.Equal(old, User().nickName);

        // Typing nothing empties the input; OK on an empty name does nothing, so after one stepped
        // second the input is still open and empty.
        H.Do("type");
        H.Do("click AvatarSelectView.onOKClick");
        H.RunUntil(() => false, 1);
        Assert.Contains("NameInput: []", H.Screen());

        H.Do("type " + fresh);
        H.Do("click AvatarSelectView.onOKClick");
        Assert.True(H.RunUntil(() => H.Screen().Contains("InfoBar/PlayerName: " + fresh)), H.Screen());
        Assert.DoesNotContain("NameInput", H.Screen());
        Assert.Equal(fresh, User().nickName);
        Assert.Equal(fresh, PlayerPrefs.GetString("fake_name"));

        // Reopening the input shows the current name; cancel closes it.
        H.Do("click AvatarSelectView.onUserNameClick");
        Assert.Contains("NameInput: [" + fresh + "]", H.Screen());
        H.Do("click AvatarSelectView.onCancelClick");
        Assert.DoesNotContain("NameInput", H.Screen());
    }

    [Fact]
    public void AvatarButtonSetsTheAvatarAndShowsItInTheEditorAndTheInfoBar()
    {
        H.Launch();
        OpenEditor();
        // Editor image, info bar and the stored avatar must all become 4.
        H.Do("click 4.SetAvatar");
        Assert.True(H.RunUntil(() => H.Screen().Contains("AvatarSelectView/Avatar: image avatar_4")
            && H.Screen().Contains("InfoBar/playerAvatar: image avatar_4")), H.Screen());
        Assert.Equal(4, User().avatar);
    }
}
